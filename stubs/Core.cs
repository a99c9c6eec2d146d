// Stand-in for the maker's framework (Welririx.Core): results, conversions, null defaults, the
// server application (components by moniker, resource strings, the SQLite database).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace Welririx.Core
{
	public enum ResultSeverity { Success, Information, Attention, Warning, Error, Abort }

	public interface ICompoundResult
	{
		bool IsSuccess { get; }
	}

	/// <summary>Outcome of a call; results are added together and the most severe one wins.</summary>
	public class Result : ICompoundResult
	{
		public long Code { get; private set; }
		public ResultSeverity Severity { get; private set; }
		public string Description { get; private set; }
		public Exception Exception { get; private set; }
		public bool IsNoDataFound { get; private set; }

		public Result() { Description = ""; }
		public Result(object source, long code, ResultSeverity severity, string description) : this(source, code, severity, description, null) { }
		public Result(object source, long code, ResultSeverity severity, string description, Exception e)
		{
			Code = code; Severity = severity; Description = description ?? ""; Exception = e;
		}
		public Result(long code, ResultSeverity severity, string description) : this(null, code, severity, description, null) { }

		public static Result Success { get { return new Result(); } }
		public static Result NoDataFound { get { return new Result { Severity = ResultSeverity.Information, IsNoDataFound = true, Description = "No data found." }; } }
		public static Result Failure(string description) { return new Result(null, 1, ResultSeverity.Error, description); }

		public bool IsSuccess { get { return Severity <= ResultSeverity.Information; } }
		public bool HasFailed { get { return !IsSuccess; } }

		public static Result operator +(Result a, ICompoundResult b)
		{
			Result other = b as Result ?? (b == null || b.IsSuccess ? Success : Failure("Failed."));
			if (a == null) return other;
			Result sum = new Result { Code = a.Code, Severity = a.Severity, Description = a.Description, Exception = a.Exception, IsNoDataFound = a.IsNoDataFound || other.IsNoDataFound };
			if (other.Severity != ResultSeverity.Success && other.Severity >= a.Severity)
			{
				sum.Code = other.Code; sum.Severity = other.Severity; sum.Description = other.Description; sum.Exception = other.Exception ?? a.Exception;
			}
			return sum;
		}

		public override string ToString() { return Severity + " " + Code + ": " + Description; }
	}

	public class ResultException : Exception
	{
		public Result Result { get; private set; }
		public ResultException(Result result) : base(result.Description, result.Exception) { Result = result; }
	}

	public static class Converter
	{
		public static string CastToString(object value)
		{
			return value == null || value is DBNull ? "" : Convert.ToString(value);
		}

		public static int CastToInt(object value)
		{
			if (value == null || value is DBNull) return 0;
			if (value is bool) return (bool)value ? 1 : 0;
			if (value is Enum || value is IConvertible && !(value is string)) { try { return Convert.ToInt32(value); } catch { return 0; } }
			int i; double d;
			if (int.TryParse(value.ToString().Trim(), out i)) return i;
			return double.TryParse(value.ToString().Trim(), out d) ? (int)d : 0;
		}

		public static double CastToDouble(object value)
		{
			if (value == null || value is DBNull) return 0;
			double d;
			return double.TryParse(Convert.ToString(value), out d) ? d : 0;
		}

		public static bool StringToBoolean(string value)
		{
			value = (value ?? "").Trim().ToLowerInvariant();
			return value == "true" || value == "1" || value == "yes" || value == "on";
		}

		public static string ResultToString(Result result) { return result == null ? "" : result.Description; }
	}

	/// <summary>Resource strings: the .resx of the caller's namespace, with {0}… filled from the arguments.</summary>
	public class StringTable
	{
		private readonly Dictionary<string, Dictionary<string, string>> files = new Dictionary<string, Dictionary<string, string>>();

		private string Find(string ns, string id)
		{
			Dictionary<string, string> table;
			lock (files)
			{
				if (!files.TryGetValue(ns, out table))
				{
					table = new Dictionary<string, string>();
					foreach (string dir in new[] { "src", "stubs" })
					{
						string path = Path.Combine(ServerApplication.RootPath, dir, ns + ".resx");
						if (File.Exists(path))
							foreach (XElement data in XDocument.Load(path).Root.Elements("data"))
								table[(string)data.Attribute("name")] = (string)data.Element("value") ?? "";
					}
					files[ns] = table;
				}
			}
			string text;
			return table.TryGetValue(id ?? "", out text) ? text : null;
		}

		private static string Namespace(object owner) { return owner == null ? "Welririx.Billing" : owner.GetType().Namespace; }

		public Result LoadStringFromResourceFile(ref string text, string id, string ns)
		{
			string found = Find(ns, id);
			if (found == null) return new Result(this, 1, ResultSeverity.Error, "String " + id + " not found in " + ns + ".resx");
			text = found;
			return Result.Success;
		}

		public Result LoadLocalString(ref string text, object owner, string id)
		{
			return LoadStringFromResourceFile(ref text, id, Namespace(owner));
		}

		public string LoadLocalString(string id, object owner)
		{
			return Find(Namespace(owner), id) ?? id;
		}

		public string LoadLocalString(string id, object owner, string[] args)
		{
			return string.Format(LoadLocalString(id, owner), args.Cast<object>().ToArray());
		}
	}

	public static class ServerApplication
	{
		private static string root;
		public static readonly StringTable Strings = new StringTable();

		/// <summary>The web root: the folder that holds src/, stubs/ and App_Data/.</summary>
		public static string RootPath
		{
			get { return root ?? (root = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory); }
			set { root = value; }
		}

		public static string Setting(string name)
		{
			string value = Environment.GetEnvironmentVariable("BILLING_" + name.ToUpperInvariant());
			return string.IsNullOrEmpty(value) ? ConfigurationManager.AppSettings[name] : value;
		}

		public static DateTime GetDateNow() { return DateTime.Now; }

		public static Type FindType(string moniker)
		{
			return typeof(ServerApplication).Assembly.GetType(moniker);
		}

		/// <summary>Creates a component or applet by its moniker (full type name) or by an interface it implements.</summary>
		public static object NewComponent(string moniker, object user)
		{
			Type type = FindType(moniker);
			return type == null ? null : Create(type, user);
		}

		public static T NewComponent<T>(object user) where T : class
		{
			Type type = typeof(T).IsInterface || typeof(T).IsAbstract
				? typeof(ServerApplication).Assembly.GetTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
				: typeof(T);
			return type == null ? null : Create(type, user) as T;
		}

		private static object Create(Type type, object user)
		{
			object created = Activator.CreateInstance(type);
			Welririx.Core.Business.Component component = created as Welririx.Core.Business.Component;
			if (component != null) component.UserInfo = user is Welririx.Core.Business.IComponent && !(user is Welririx.Core.Business.Component) ? ((Welririx.Core.Business.IComponent)user).UserInfo : user;
			return created;
		}
	}
}

namespace Welririx.Core.Business
{
	using Welririx.Core;

	public static class NullDefault
	{
		public const string StringDefault = "";
		public const int IntDefault = 0;
		public const double DoubleDefault = 0;
		public const bool BoolDefault = false;
		public static readonly DateTime DateTimeDefault = DateTime.MinValue;
	}

	public interface IComponent
	{
		object UserInfo { get; }
		Result LoadByKey();
		Result Update();
		Result CopyFrom(object source);
	}

	public interface IReadOnlyComponent
	{
		bool IsLoaded { get; }
		Result Clear();
	}

	public interface IComponentCollection
	{
		object this[int index] { get; }
	}

	public interface IComponentCode
	{
		string Code { get; set; }
	}

	/// <summary>Base of the stand-in and Billing components: key, auto-load and the null record (key 1 or less).</summary>
	public abstract class Component : IComponent, IReadOnlyComponent
	{
		public object UserInfo { get; set; }
		public bool AutoLoad { get; set; }
		public bool IsLoaded { get; protected set; }

		protected Component() { AutoLoad = true; }

		/// <summary>The record's key; a component with AutoLoad loads itself when it is set.</summary>
		protected abstract int Key { get; set; }
		public bool IsNullRec { get { return Key <= 1; } }

		protected void KeyChanged()
		{
			IsLoaded = false;
			if (AutoLoad && Key > 0) LoadByKey();
		}

		public abstract Result LoadByKey();
		public virtual Result Update() { return Result.Success; }

		/// <summary>Copies every public read/write property of a component of the same type.</summary>
		public virtual Result CopyFrom(object source)
		{
			if (source == null || !GetType().IsInstanceOfType(source)) return Result.Failure("Cannot copy from " + source);
			bool autoLoad = AutoLoad;
			AutoLoad = false;
			foreach (var p in GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.Name != "AutoLoad"))
				p.SetValue(this, p.GetValue(source, null), null);
			AutoLoad = autoLoad;
			IsLoaded = ((Component)source).IsLoaded;
			return Result.Success;
		}

		public virtual Result Clear()
		{
			Component empty = (Component)Activator.CreateInstance(GetType());
			empty.UserInfo = UserInfo;
			empty.AutoLoad = false;
			CopyFrom(empty);
			IsLoaded = false;
			return Result.Success;
		}
	}

	/// <summary>Base of a collection component: its items, counted, indexed and enumerated.</summary>
	public abstract class ComponentCollection<T> : Component, System.Collections.ICollection, IComponentCollection
	{
		protected readonly List<T> Items = new List<T>();
		public int Count { get { return Items.Count; } }
		public object this[int index] { get { return Items[index]; } }
		public object SyncRoot { get { return Items; } }
		public bool IsSynchronized { get { return false; } }
		public void CopyTo(Array array, int index) { ((System.Collections.ICollection)Items).CopyTo(array, index); }
		public System.Collections.IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
	}

	/// <summary>A code from a code table (cycle, account class, area, billing status).</summary>
	public class ComponentCode : IComponentCode
	{
		public string Code { get; set; }
		public ComponentCode() { Code = ""; }
		public override string ToString() { return Code; }
	}
}

namespace Welririx.Core.Data
{
	using Welririx.Core;

	/// <summary>The SQLite database: made from the schema files when its file is missing. Values go in as parameters @p0, @p1, ….</summary>
	public static class Db
	{
		private static readonly object creating = new object();

		public static string DatabasePath
		{
			get
			{
				string path = ServerApplication.Setting("Database") ?? "App_Data/billing.db";
				return Path.IsPathRooted(path) ? path : Path.Combine(ServerApplication.RootPath, path);
			}
		}

		public static SqliteConnection Open()
		{
			string path = DatabasePath;
			lock (creating)
			{
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					using (var created = new SqliteConnection("Data Source=" + path))
					{
						created.Open();
						foreach (string schema in new[] { "stubs/Framework.sql", "src/Billing.sql" })
							using (var cmd = new SqliteCommand(File.ReadAllText(Path.Combine(ServerApplication.RootPath, schema)), created))
								cmd.ExecuteNonQuery();
					}
				}
			}
			var connection = new SqliteConnection("Data Source=" + path + ";Default Timeout=30");
			connection.Open();
			return connection;
		}

		private static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
		{
			var cmd = new SqliteCommand(sql, connection);
			for (int i = 0; i < args.Length; i++)
			{
				object value = args[i];
				if (value is Enum) value = Convert.ToInt32(value);
				cmd.Parameters.AddWithValue("@p" + i, value ?? DBNull.Value);
			}
			return cmd;
		}

		public static DataTable Query(string sql, params object[] args)
		{
			using (var connection = Open())
			using (var cmd = Command(connection, sql, args))
			using (var reader = cmd.ExecuteReader())
			{
				var table = new DataTable();
				for (int i = 0; i < reader.FieldCount; i++) table.Columns.Add(reader.GetName(i), typeof(object));
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					table.Rows.Add(values);
				}
				return table;
			}
		}

		public static int Execute(string sql, params object[] args)
		{
			using (var connection = Open())
			using (var cmd = Command(connection, sql, args))
				return cmd.ExecuteNonQuery();
		}

		/// <summary>Runs an INSERT and answers the new row's key.</summary>
		public static int Insert(string sql, params object[] args)
		{
			using (var connection = Open())
			{
				using (var cmd = Command(connection, sql, args)) cmd.ExecuteNonQuery();
				using (var cmd = new SqliteCommand("SELECT last_insert_rowid()", connection)) return Convert.ToInt32(cmd.ExecuteScalar());
			}
		}

		public static object Scalar(string sql, params object[] args)
		{
			using (var connection = Open())
			using (var cmd = Command(connection, sql, args))
				return cmd.ExecuteScalar();
		}

		public static DateTime Date(object value)
		{
			if (value == null || value is DBNull || Convert.ToString(value) == "") return DateTime.MinValue;
			return value is DateTime ? (DateTime)value : DateTime.Parse(Convert.ToString(value), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>Dates are stored as sortable text.</summary>
		public static object Text(DateTime value)
		{
			return value == DateTime.MinValue ? (object)DBNull.Value : value.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
