// Stand-in for the maker's framework and other modules: the signed-in user (from Web.config),
// employees, accounts (Welririx.Core.AccessControl, Welririx.Core.Business) and meter-reading
// routes (Welririx.MeterManagement.Water).
using System;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
	public interface IAccessUser
	{
		bool HasAccess(int right);
		bool HasPurchasedServerLicense(string license);
	}

	public interface IAccessUserBase
	{
		IEmployee Employee { get; }
	}

	/// <summary>The stand-in user: employee and access rights from the settings. It holds no licence.</summary>
	public class AccessUser : IAccessUser, IAccessUserBase, IComponent
	{
		public IEmployee Employee { get; private set; }
		public object UserInfo { get { return this; } }

		public AccessUser()
		{
			Employee = new Employee { EmployeeID = Converter.CastToInt(ServerApplication.Setting("UserEmployeeID")), Name = ServerApplication.Setting("UserName") ?? "" };
		}

		public bool HasAccess(int right)
		{
			return (ServerApplication.Setting("UserRights") ?? "").Split(',').Select(r => r.Trim()).Contains(right.ToString());
		}

		/// <summary>Licence check: the stand-in has no licence server, so no licence is ever held.</summary>
		public bool HasPurchasedServerLicense(string license) { return false; }

		public Result LoadByKey() { return Result.Success; }
		public Result Update() { return Result.Success; }
		public Result CopyFrom(object source) { return Result.Success; }
	}
}

namespace Welririx.Core.Business
{
	public interface IEmployeeBase
	{
		int EmployeeID { get; set; }
		string Name { get; set; }
	}

	public interface IEmployee : IEmployeeBase { }

	public class Employee : Component, IEmployee
	{
		private int id;
		public int EmployeeID { get { return id; } set { id = value; KeyChanged(); } }
		public string Name { get; set; }
		protected override int Key { get { return id; } set { id = value; } }
		public Employee() { Name = ""; }

		public override Result LoadByKey()
		{
			DataTable t = Db.Query("SELECT Name FROM Employee WHERE EmployeeID = @p0", id);
			if (t.Rows.Count == 0) return Result.NoDataFound;
			Name = Converter.CastToString(t.Rows[0][0]);
			IsLoaded = true;
			return Result.Success;
		}
	}

	public interface IAccountBase
	{
		int AccountKey { get; set; }
	}

	public interface IAccount : IAccountBase { }

	public class Account : Component, IAccount
	{
		private int key;
		public int AccountKey { get { return key; } set { key = value; KeyChanged(); } }
		public string AccountNumber { get; set; }
		public string Name { get; set; }
		protected override int Key { get { return key; } set { key = value; } }
		public Account() { AccountNumber = ""; Name = ""; }

		public override Result LoadByKey()
		{
			DataTable t = Db.Query("SELECT AccountNumber, Name FROM Account WHERE AccountKey = @p0", key);
			if (t.Rows.Count == 0) return Result.NoDataFound;
			AccountNumber = Converter.CastToString(t.Rows[0][0]);
			Name = Converter.CastToString(t.Rows[0][1]);
			IsLoaded = true;
			return Result.Success;
		}
	}
}

namespace Welririx.MeterManagement.Water
{
	public interface IRouteBase
	{
		int RouteKey { get; set; }
		string RouteId { get; set; }
		IComponentCode ReadingCycle { get; }
	}

	public interface IRoute : IRouteBase, IComponent { }

	public class Route : Component, IRoute
	{
		private int key;
		public int RouteKey { get { return key; } set { key = value; KeyChanged(); } }
		public string RouteId { get; set; }
		public string Description { get; set; }
		public IComponentCode ReadingCycle { get; set; }
		protected override int Key { get { return key; } set { key = value; } }
		public Route() { RouteId = ""; Description = ""; ReadingCycle = new ComponentCode(); }

		public override Result LoadByKey()
		{
			DataTable t = Db.Query("SELECT RouteId, Description, ReadingCycle FROM Route WHERE RouteKey = @p0", key);
			if (t.Rows.Count == 0) return Result.NoDataFound;
			RouteId = Converter.CastToString(t.Rows[0][0]);
			Description = Converter.CastToString(t.Rows[0][1]);
			ReadingCycle = new ComponentCode { Code = Converter.CastToString(t.Rows[0][2]) };
			IsLoaded = true;
			return Result.Success;
		}
	}
}
