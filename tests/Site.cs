using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Billing.Tests
{
	/// <summary>Paths shared by the tests: the repository root and a fresh database file.</summary>
	public static class Repo
	{
		public static readonly string Root = FindRoot();

		private static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "Billing.csproj"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}

		/// <summary>Points the Billing components of this process at a database file (made when missing).</summary>
		public static void UseDatabase(string path)
		{
			Welririx.Core.ServerApplication.RootPath = Root;
			Environment.SetEnvironmentVariable("BILLING_DATABASE", path);
		}

		public static string FreshDatabase()
		{
			return Path.Combine(Path.GetTempPath(), "billing-test-" + Guid.NewGuid().ToString("N") + ".db");
		}
	}

	/// <summary>Base of the rule tests: each test on a fresh database.</summary>
	public abstract class FreshDatabaseTests : IDisposable
	{
		private readonly string database = Repo.FreshDatabase();
		protected FreshDatabaseTests() { Repo.UseDatabase(database); }
		public void Dispose() { File.Delete(database); }
	}

	/// <summary>The real site, started by the start script on a free port with a fresh database.</summary>
	public class Site : IDisposable
	{
		private readonly Process process;
		public string BaseUrl { get; private set; }
		public string Database { get; private set; }

		public Site() : this(new Dictionary<string, string>()) { }

		/// <summary>A site with settings of its own (BILLING_… environment variables).</summary>
		protected Site(IDictionary<string, string> settings)
		{
			int port = FreePort();
			Database = Repo.FreshDatabase();
			BaseUrl = "http://127.0.0.1:" + port;
			var start = new ProcessStartInfo("bash", Path.Combine(Repo.Root, "start.sh")) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			start.EnvironmentVariables["PORT"] = port.ToString();
			start.EnvironmentVariables["FASTCGI_PORT"] = FreePort().ToString();
			start.EnvironmentVariables["BILLING_DATABASE"] = Database;
			start.EnvironmentVariables["RUN_DIR"] = Path.Combine(Path.GetTempPath(), "billing-run-" + port);
			foreach (var setting in settings) start.EnvironmentVariables[setting.Key] = setting.Value;
			process = Process.Start(start);
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			var client = new HttpClient();
			for (int i = 0; i < 240; i++)
			{
				try { if (client.GetAsync(BaseUrl + "/stubs/StartPage.aspx").Result.StatusCode == HttpStatusCode.OK) return; }
				catch (AggregateException) { }
				Thread.Sleep(500);
			}
			throw new Exception("The site did not start.");
		}

		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Runs SQL on the site's database (values as @p0, @p1, …).</summary>
		public System.Data.DataTable Sql(string sql, params object[] args)
		{
			Repo.UseDatabase(Database);
			return Welririx.Core.Data.Db.Query(sql, args);
		}

		/// <summary>A new browser session on the site.</summary>
		public Browser Browser() { return new Browser(BaseUrl); }

		public void Dispose()
		{
			try { Process.Start("kill", "-TERM " + process.Id).WaitForExit(); process.WaitForExit(10000); } catch (Exception) { }
			File.Delete(Database);
		}
	}

	/// <summary>
	/// A browser session: keeps the cookie and the current page's form fields, and posts a rule the
	/// way the page's script does.
	/// </summary>
	public class Browser
	{
		private readonly HttpClient client;
		private readonly string baseUrl;
		public string Html { get; private set; }
		public Uri Url { get; private set; }

		public Browser(string baseUrl)
		{
			this.baseUrl = baseUrl;
			client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true });
			client.Timeout = TimeSpan.FromMinutes(3);
		}

		private string Read(HttpResponseMessage response)
		{
			Url = response.RequestMessage.RequestUri;
			Html = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.IsSuccessStatusCode, "HTTP " + (int)response.StatusCode + " at " + Url + ": " + Text);
			return Html;
		}

		public string Get(string path) { return Read(client.GetAsync(baseUrl + path).Result); }

		/// <summary>Starts an entry point from the start page.</summary>
		public string Start(string moniker, object arg = null)
		{
			return Get("/stubs/StartPage.aspx?start=" + moniker + (arg == null ? "" : "&arg=" + arg));
		}

		/// <summary>The page's text without tags.</summary>
		public string Text { get { return HttpUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html ?? "", "<script.*?</script>", " ", RegexOptions.Singleline), "<[^>]+>", " ")); } }

		/// <summary>The form's current fields, as a browser would post them.</summary>
		public Dictionary<string, string> Fields()
		{
			var fields = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
			{
				string tag = m.Value, name = Attr(tag, "name"), type = (Attr(tag, "type") ?? "text").ToLowerInvariant();
				if (name == null || tag.Contains("disabled=")) continue;
				if ((type == "checkbox" || type == "radio") && !tag.Contains("checked")) continue;
				if (type == "button" || type == "submit") continue;
				fields[name] = HttpUtility.HtmlDecode(Attr(tag, "value") ?? (type == "checkbox" ? "on" : ""));
			}
			foreach (Match m in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
			{
				string name = Attr(m.Groups[1].Value, "name");
				if (name == null || m.Groups[1].Value.Contains("disabled=")) continue;
				Match option = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected");
				if (!option.Success) option = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"");
				if (option.Success) fields[name] = HttpUtility.HtmlDecode(option.Groups[1].Value);
			}
			return fields;
		}

		private static string Attr(string tag, string name)
		{
			Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
			return m.Success ? m.Groups[1].Value : null;
		}

		/// <summary>The name attribute of the input whose id is given (ClientID → UniqueID).</summary>
		public string NameOf(string id)
		{
			Match m = Regex.Match(Html, "<(input|select)[^>]*\\sid=\"([^\"]*" + Regex.Escape(id) + ")\"[^>]*>");
			Assert.True(m.Success, "No input " + id + " on " + Url);
			return Attr(m.Value, "name");
		}

		/// <summary>The opening tag of the element whose id ends with the given id.</summary>
		public string Tag(string id)
		{
			Match m = Regex.Match(Html, "<[a-z]+[^>]*\\sid=\"[^\"]*?" + Regex.Escape(id) + "\"[^>]*>");
			Assert.True(m.Success, "No element " + id + " on " + Url);
			return m.Value;
		}

		/// <summary>The ClientID of the element whose id ends with the given id.</summary>
		public string IdOf(string id)
		{
			Match m = Regex.Match(Html, "\\sid=\"([^\"]*?" + Regex.Escape(id) + ")\"");
			Assert.True(m.Success, "No element " + id + " on " + Url);
			return m.Groups[1].Value;
		}

		/// <summary>Posts the form with a rule, as the control with that id would; values are set by input id first.</summary>
		public string Post(string sourceId, string rule, string arg = "", Dictionary<string, string> values = null)
		{
			Dictionary<string, string> fields = Fields();
			if (values != null)
				foreach (var v in values)
				{
					string name = v.Key.EndsWith("$sel") ? v.Key : NameOf(v.Key);
					if (v.Value == null) fields.Remove(name); else fields[name] = v.Value;
				}
			fields["__WXSOURCE"] = sourceId;
			fields["__WXRULE"] = rule;
			fields["__WXARG"] = arg;
			string action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value;
			var target = new Uri(Url, HttpUtility.HtmlDecode(action));
			return Read(client.PostAsync(target, new FormUrlEncodedContent(fields)).Result);
		}

		/// <summary>Clicks a button, link or tab by its rule; the source is the element whose id ends with id.</summary>
		public string Click(string id, string rule, string arg = "", Dictionary<string, string> values = null)
		{
			return Post(IdOf(id), rule, arg, values);
		}

		/// <summary>Answers the message box that is shown with one of its buttons.</summary>
		public string Answer(string button, int box = 0)
		{
			return Post(box.ToString(), "MessageBoxClicked", button);
		}
	}
}
