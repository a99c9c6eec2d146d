/*
 * Keeps one bill-run row and runs its processing against the Bill, Charge, Account,
 * BillRunException and BillRunActivity tables. Loading fills the properties from the BillRun row,
 * then LoadCounts reads bill totals and the bill rows; SaveRow writes every column back, inserting
 * when the key is 1 or less. Processing goes through Process, whether started directly, by
 * ContinueBillRun or by the batch task: it calculates first, then refreshes mail-to info, posts
 * and outputs. Before each step it checks the schedule's stored task status, so a halt set by
 * HaltThisRun stops it. Reversal, undo, checks and grid queries act on the run's stored bills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.MeterManagement.Water;

namespace Welririx.Billing
{
	/// <summary>
	/// A bill run: its criteria, dates, activity flags, counts and schedule, and the processing that
	/// bills the matching accounts' unbilled charges.
	/// </summary>
	public class BillRun : Component, IBillRun
	{
		#region Members

		private struct ResultCodes
		{
			/// <summary>
			/// Code of the error result returned when the batch config file or its node is missing.
			/// </summary>
			public const long NOTFOUNDConfig = 1;
			public const long NOTFOUNDBillRun = 2;
		}

		/// <summary>How a processing picks its accounts and activities.</summary>
		private enum ProcessMode
		{
			/// <summary>The chosen activities; calculation takes every matching account.</summary>
			Activities,
			/// <summary>A halted run resumed: the matching accounts not done yet, then the other chosen activities.</summary>
			Resume,
			/// <summary>Calculation of the given accounts only.</summary>
			Continue
		}

		private const string RowColumns = "RunType, Description, BillTypeKey, AccountKey, CycleCode, RouteId, AccountArea, AccountClass, BillingStatus, IsPreselected, "
			+ "BillDate, DueDate, BillingPeriodFromDate, BillingPeriodToDate, CommitNumber, InitiatedBy, InitiatedDateTime, RunAverageBPM, "
			+ "IsCalculating, IsCalculated, IsRefreshBillMailToInfo, IsPosting, IsOutputting, IsPosted, IsOutputted, IsReversed, WasSecondStepPosted, "
			+ "TotalNumberOfBills, ScheduleKey";

		/// <summary>
		/// Bill count limit used by EvaluateReverseUndoProcessType when the LargeBillRunLimit
		/// setting is empty or missing.
		/// </summary>
		private const int DefaultLargeBillRunLimit = 100;

		/// <summary>
		/// Backing field of both BillRunKey and Key; a value of 1 or less means the run has no row
		/// yet, so SaveRow inserts.
		/// </summary>
		private int billRunKey;

		#endregion

		#region Properties

		public int BillRunKey { get { return billRunKey; } set { billRunKey = value; KeyChanged(); } }
		public BillRunType RunType { get; set; }
		public string Description { get; set; }
		public IBillType BillType { get; set; }
		public IAccount Account { get; private set; }
		public IRoute Route { get; private set; }
		public IComponentCode BillingCycle { get; private set; }
		public IComponentCode AccountArea { get; private set; }
		public IComponentCode AccountClass { get; private set; }
		public IComponentCode BillingStatus { get; private set; }
		public bool IsPreselected { get; set; }
		public DateTime BillDate { get; set; }
		public DateTime DueDate { get; set; }
		public DateTime BillingPeriodFromDate { get; set; }
		public DateTime BillingPeriodToDate { get; set; }
		public int CommitNumber { get; set; }
		public IEmployee InitiatedBy { get; private set; }
		public DateTime InitiatedDateTime { get; set; }
		public double RunAverageBPM { get; set; }
		public bool IsCalculating { get; set; }
		public bool IsCalculated { get; set; }
		public bool IsRefreshBillMailToInfo { get; set; }
		public bool IsPosting { get; set; }
		public bool IsOutputting { get; set; }
		public bool IsPosted { get; private set; }
		/// <summary>The run has bills and all of them are posted.</summary>
		public bool IsFullyPosted { get; private set; }
		public bool IsOutputted { get; private set; }
		public bool IsReversed { get; private set; }
		/// <summary>Posted in a processing that did not calculate.</summary>
		public bool WasSecondStepPosted { get; private set; }
		/// <summary>
		/// Reads the in-memory schedule's status, which can differ from the stored one; HaltThisRun
		/// and Halt query the stored status instead.
		/// </summary>
		public bool IsProcessing { get { return Schedule.TaskStatus == BatchTaskStatus.Processing; } }
		public bool IsResumeMode { get; set; }
		/// <summary>The run's schedule; a run without one points at the key-1 null schedule.</summary>
		public ISchedule Schedule { get; private set; }
		/// <summary>The bills expected while calculating; the bills made once processing ends.</summary>
		public int TotalNumberOfBills { get; private set; }
		/// <summary>Bills of the run that are not reversed.</summary>
		public int NumberOfBillsInRun { get; private set; }
		public int NumberOfExceptions { get; private set; }
		/// <summary>Principal of the bills that are not reversed.</summary>
		public decimal PrincipalTotal { get; private set; }
		/// <summary>The run's bills (data rows), reversed ones included.</summary>
		public ICollection Bills { get; private set; }

		/// <summary>
		/// Same field as BillRunKey, but set without calling KeyChanged.
		/// </summary>
		protected override int Key { get { return billRunKey; } set { billRunKey = value; } }

		#endregion

		#region Load, Save, Clear

		public BillRun()
		{
			// Starts every property at its default, so no sub-object is null before a load.
			Reset();
		}

		/// <summary>An empty run with new sub-objects and key 0.</summary>
		public override Result Clear()
		{
			Result result = Result.Success;
			Reset();
			return result;
		}

		public override Result LoadByKey()
		{
			Result result = Result.Success;
			// Reads by the current billRunKey, so the key must be set before calling; when no row
			// is found the properties stay as they were and NoDataFound is added.
			DataTable table = Db.Query("SELECT BillRunKey, " + RowColumns + " FROM BillRun WHERE BillRunKey = @p0", billRunKey);
			if (table.Rows.Count == 0)
			{
				IsLoaded = false;
				result += Result.NoDataFound;
			}
			else
			{
				Fill(table.Rows[0]);
				// Counts, principal total and the bill rows come from the Bill and
				// BillRunException tables rather than from the run row.
				LoadCounts();
				IsLoaded = true;
			}
			return result;
		}

		/// <summary>Saves the run (a new one is inserted) and its schedule when it has one.</summary>
		public override Result Update()
		{
			Result result = Result.Success;
			SaveRow();
			// The key-1 null schedule is never updated from here.
			if (!Schedule.IsNullRec)
			{
				result += Schedule.Update();
			}
			return result;
		}

		/// <summary>
		/// Same as Update: the run row and, when present, its schedule.
		/// </summary>
		public Result UpdateBillRunSchedule()
		{
			Result result = Result.Success;
			result += Update();
			return result;
		}

		/// <summary>
		/// Shared by the constructor and Clear. Account, Route, the codes, InitiatedBy and Schedule
		/// get fresh objects, so references taken before a reset keep pointing at the old ones.
		/// </summary>
		private void Reset()
		{
			billRunKey = 0;
			// A new run is a utility run until another run type is chosen.
			RunType = BillRunType.UtilityRun;
			Description = NullDefault.StringDefault;
			BillType = new BillTypeComponent();
			Account = new Welririx.Core.Business.Account();
			Route = new Welririx.MeterManagement.Water.Route();
			BillingCycle = new ComponentCode();
			AccountArea = new ComponentCode();
			AccountClass = new ComponentCode();
			BillingStatus = new ComponentCode();
			IsPreselected = false;
			BillDate = NullDefault.DateTimeDefault;
			DueDate = NullDefault.DateTimeDefault;
			BillingPeriodFromDate = NullDefault.DateTimeDefault;
			BillingPeriodToDate = NullDefault.DateTimeDefault;
			CommitNumber = 0;
			InitiatedBy = new Employee();
			InitiatedDateTime = NullDefault.DateTimeDefault;
			RunAverageBPM = 0;
			IsCalculating = false;
			IsCalculated = false;
			IsRefreshBillMailToInfo = false;
			IsPosting = false;
			IsOutputting = false;
			IsPosted = false;
			IsFullyPosted = false;
			IsOutputted = false;
			IsReversed = false;
			WasSecondStepPosted = false;
			IsResumeMode = false;
			Schedule = new Welririx.Core.BatchProcessing.Schedule();
			TotalNumberOfBills = 0;
			NumberOfBillsInRun = 0;
			NumberOfExceptions = 0;
			PrincipalTotal = 0;
			Bills = new ArrayList();
			IsLoaded = false;
		}

		private void Fill(DataRow row)
		{
			string runType = Converter.CastToString(row["RunType"]);
			// The run type is stored as one character, and the enum is cast from its first
			// character; SaveRow writes it back the same way, and a stored text of zero length
			// loads as NA.
			RunType = runType.Length > 0 ? (BillRunType)runType[0] : BillRunType.NA;
			Description = Converter.CastToString(row["Description"]);
			// Each related object is built from the stored key or code alone; only the route and
			// the schedule go through their own lookups.
			BillType = new BillTypeComponent { BillTypeKey = Converter.CastToInt(row["BillTypeKey"]) };
			Account = new Welririx.Core.Business.Account { AccountKey = Converter.CastToInt(row["AccountKey"]) };
			Route = LoadRoute(Converter.CastToString(row["RouteId"]));
			BillingCycle = new ComponentCode { Code = Converter.CastToString(row["CycleCode"]) };
			AccountArea = new ComponentCode { Code = Converter.CastToString(row["AccountArea"]) };
			AccountClass = new ComponentCode { Code = Converter.CastToString(row["AccountClass"]) };
			BillingStatus = new ComponentCode { Code = Converter.CastToString(row["BillingStatus"]) };
			IsPreselected = Flag(row["IsPreselected"]);
			BillDate = Db.Date(row["BillDate"]);
			DueDate = Db.Date(row["DueDate"]);
			BillingPeriodFromDate = Db.Date(row["BillingPeriodFromDate"]);
			BillingPeriodToDate = Db.Date(row["BillingPeriodToDate"]);
			CommitNumber = Converter.CastToInt(row["CommitNumber"]);
			InitiatedBy = new Employee { EmployeeID = Converter.CastToInt(row["InitiatedBy"]) };
			InitiatedDateTime = Db.Date(row["InitiatedDateTime"]);
			RunAverageBPM = Converter.CastToDouble(row["RunAverageBPM"]);
			IsCalculating = Flag(row["IsCalculating"]);
			IsCalculated = Flag(row["IsCalculated"]);
			IsRefreshBillMailToInfo = Flag(row["IsRefreshBillMailToInfo"]);
			IsPosting = Flag(row["IsPosting"]);
			IsOutputting = Flag(row["IsOutputting"]);
			IsPosted = Flag(row["IsPosted"]);
			IsOutputted = Flag(row["IsOutputted"]);
			IsReversed = Flag(row["IsReversed"]);
			WasSecondStepPosted = Flag(row["WasSecondStepPosted"]);
			TotalNumberOfBills = Converter.CastToInt(row["TotalNumberOfBills"]);
			// NullKey turns a stored schedule key of 0 or less into 1, so a run without a schedule
			// gets the key-1 schedule.
			Schedule = LoadSchedule(Converter.CastToInt(row["ScheduleKey"]));
		}

		/// <summary>The route is kept by its id text; a known id loads the whole route.</summary>
		private static IRoute LoadRoute(string routeId)
		{
			Welririx.MeterManagement.Water.Route route = new Welririx.MeterManagement.Water.Route();
			// An id of spaces only skips the lookup. Otherwise the trimmed id is matched without
			// case, and only routes with keys above 1 count, e.g. ' r7 ' finds route id 'R7'.
			int routeKey = routeId.Trim().Length == 0 ? 0 : Converter.CastToInt(Db.Scalar("SELECT RouteKey FROM Route WHERE RouteId = @p0 COLLATE NOCASE AND RouteKey > 1", routeId.Trim()));
			// No match keeps the typed id, untrimmed, as the route's id text.
			if (routeKey > 1)
			{
				route.RouteKey = routeKey;
			}
			else
			{
				route.RouteId = routeId;
			}
			return route;
		}

		private static ISchedule LoadSchedule(int scheduleKey)
		{
			// NullKey maps keys of 0 or less to 1, the null schedule's key, before loading.
			Welririx.Core.BatchProcessing.Schedule schedule = new Welririx.Core.BatchProcessing.Schedule { ScheduleKey = NullKey(scheduleKey) };
			schedule.LoadByKey();
			return schedule;
		}

		private void LoadCounts()
		{
			// One query returns four values: bills not reversed, bills not posted (reversed ones
			// included), all exceptions, and the principal of bills not reversed.
			DataRow counts = Db.Query("SELECT (SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1 AND IsReversed = 0), "
				+ "(SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1 AND IsPosted = 0), "
				+ "(SELECT COUNT(*) FROM BillRunException WHERE BillRunKey = @p0), "
				+ "(SELECT TOTAL(Principal) FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1 AND IsReversed = 0)", billRunKey).Rows[0];
			// Bills holds every bill row, reversed ones included, unlike NumberOfBillsInRun.
			Bills = Db.Query("SELECT BillKey, BillNumber, AccountKey, Principal, IsPosted, IsOutputted, IsReversed, IsDelinquent FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1 ORDER BY BillKey", billRunKey).Rows;
			NumberOfBillsInRun = Converter.CastToInt(counts[0]);
			// Fully posted needs at least one bill and no unposted one, so a run with no bills is
			// never fully posted.
			IsFullyPosted = Bills.Count > 0 && Converter.CastToInt(counts[1]) == 0;
			NumberOfExceptions = Converter.CastToInt(counts[2]);
			// The principal sum arrives as a floating number and is rounded to cents, e.g.
			// 1234.5678 becomes 1234.57.
			PrincipalTotal = Math.Round(Convert.ToDecimal(Converter.CastToDouble(counts[3])), 2);
		}

		/// <summary>Inserts the run when it has no key yet, else updates its row (never its schedule).</summary>
		private void SaveRow()
		{
			// Values follow RowColumns order exactly. Keys go through NullKey, so 0 is stored as
			// 1; flags are stored as 1 or 0, and codes are trimmed.
			object[] values = new object[]
			{
				((char)RunType).ToString(), Description ?? NullDefault.StringDefault, NullKey(BillType.BillTypeKey), NullKey(Account.AccountKey),
				Code(BillingCycle), RouteIdText(), Code(AccountArea), Code(AccountClass), Code(BillingStatus), Bit(IsPreselected),
				Db.Text(BillDate), Db.Text(DueDate), Db.Text(BillingPeriodFromDate), Db.Text(BillingPeriodToDate), CommitNumber, NullKey(InitiatedBy.EmployeeID),
				Db.Text(InitiatedDateTime), RunAverageBPM, Bit(IsCalculating), Bit(IsCalculated), Bit(IsRefreshBillMailToInfo), Bit(IsPosting), Bit(IsOutputting),
				Bit(IsPosted), Bit(IsOutputted), Bit(IsReversed), Bit(WasSecondStepPosted), TotalNumberOfBills, NullKey(Schedule.ScheduleKey)
			};
			// Column names without spaces, used only to name and number the parameters.
			string[] columns = RowColumns.Split(',').Select(c => c.Trim()).ToArray();
			// A key of 1 or less counts as new, and the insert call's result becomes the run's
			// key.
			if (billRunKey <= 1)
			{
				// Parameters are @p0 to @p28, one per column in order.
				billRunKey = Db.Insert("INSERT INTO BillRun (" + RowColumns + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", values);
			}
			else
			{
				// Each column is set from its own parameter, and the key takes the next number,
				// @p29, appended after the values.
				Db.Execute("UPDATE BillRun SET " + string.Join(", ", columns.Select((c, i) => c + " = @p" + i)) + " WHERE BillRunKey = @p" + columns.Length,
					values.Concat(new object[] { billRunKey }).ToArray());
			}
			// A saved run counts as loaded; counts and Bills are not reread here.
			IsLoaded = true;
		}

		/// <summary>The route id as typed, spelled like the route's own id when one matches.</summary>
		private string RouteIdText()
		{
			string routeId = (Route.RouteId ?? NullDefault.StringDefault).Trim();
			object known = routeId.Length == 0 ? null : Db.Scalar("SELECT RouteId FROM Route WHERE RouteId = @p0 COLLATE NOCASE AND RouteKey > 1", routeId);
			// When the trimmed id matches a route without case, the route's own spelling is
			// stored, e.g. typed 'north' is saved as 'North'. No match, or an id of zero length,
			// stores the trimmed text.
			return known == null || known is DBNull ? routeId : Converter.CastToString(known);
		}

		/// <summary>
		/// All keys of 1 or less map to 1, the null-record key used throughout: 0 becomes 1, and 57
		/// stays 57.
		/// </summary>
		private static int NullKey(int key) { return key > 1 ? key : 1; }
		private static int Bit(bool value) { return value ? 1 : 0; }
		/// <summary>
		/// Only a stored 1 reads as true; any other value, 2 included, is false.
		/// </summary>
		private static bool Flag(object value) { return Converter.CastToInt(value) == 1; }
		/// <summary>
		/// A null code falls back to the default string; codes are compared and saved trimmed.
		/// </summary>
		private static string Code(IComponentCode code) { return (code.Code ?? NullDefault.StringDefault).Trim(); }

		#endregion

		#region Scheduling and batch settings

		/// <summary>Reads the child elements of a node of src/BillingBatchManager.config into the table by element name.</summary>
		public Result GetBillingBatchManagerConfigInfo(string p_sNode, ref Hashtable p_htConfigInfo)
		{
			Result result = Result.Success;
			// The config file is looked up under the server root's src folder.
			string path = Path.Combine(ServerApplication.RootPath, "src", "BillingBatchManager.config");
			// A missing file and a missing node both leave node null and end in the same error
			// result, with the table untouched.
			XElement node = File.Exists(path) ? XDocument.Load(path).Root.Element(p_sNode ?? NullDefault.StringDefault) : null;
			if (node == null)
			{
				result += new Result(this, ResultCodes.NOTFOUNDConfig, ResultSeverity.Error, "Node " + p_sNode + " not found in " + path);
			}
			else
			{
				// The table is created only when the caller passes null; an existing table keeps
				// its other entries.
				if (p_htConfigInfo == null)
				{
					p_htConfigInfo = new Hashtable();
				}
				foreach (XElement element in node.Elements())
				{
					// Element values are trimmed; when element names repeat, the last one read
					// wins.
					p_htConfigInfo[element.Name.LocalName] = element.Value.Trim();
				}
			}
			return result;
		}

		/// <summary>
		/// Stores the run and its schedule (task, time schedule and server already set by the caller);
		/// the task's condition names the new run and the task waits enqueued.
		/// </summary>
		public Result ScheduleBillRun(int p_iCommitNumber)
		{
			Result result = Result.Success;
			CommitNumber = p_iCommitNumber;
			// InitiatedDateTime is stamped only while still at its default, so scheduling again
			// keeps the first time.
			if (InitiatedDateTime == NullDefault.DateTimeDefault)
			{
				InitiatedDateTime = DateTime.Now;
			}
			// The row is saved first, so a new run has its key before the task condition is built
			// from it.
			SaveRow();

			Schedule.Task.SetCondition(new BillRunTaskCondition { BillRunKey = billRunKey }, billRunKey);
			Schedule.TaskStatus = BatchTaskStatus.Enqueued;
			// A schedule without a next date takes its starting date as the first run time.
			if (Schedule.TimeSchedule.NextScheduleDate == NullDefault.DateTimeDefault)
			{
				Schedule.TimeSchedule.NextScheduleDate = Schedule.TimeSchedule.StartingDate;
			}
			result += Schedule.Add();
			if (result.IsSuccess)
			{
				// SaveRow ran before the schedule was added, so the run row's ScheduleKey is
				// written again here from the schedule after the add. When the add fails, the row
				// keeps the schedule key it was saved with.
				Db.Execute("UPDATE BillRun SET ScheduleKey = @p0 WHERE BillRunKey = @p1", Schedule.ScheduleKey, billRunKey);
			}
			return result;
		}

		/// <summary>A run in process gets its task status set to HaltCancel; the processing stops at its next account.</summary>
		public Result HaltThisRun(ref string p_sMessageId, ref bool p_bHalted)
		{
			Result result = Result.Success;
			// The stored status is read rather than the in-memory one, so a status changed after
			// this object loaded is seen; only a run in Processing can be halted.
			if (!Schedule.IsNullRec && StoredTaskStatus() == BatchTaskStatus.Processing)
			{
				// The stored row is what the processing loop polls through Halt; the in-memory
				// status is set to match.
				Db.Execute("UPDATE Schedule SET TaskStatus = @p0 WHERE ScheduleKey = @p1", BatchTaskStatus.HaltCancel, Schedule.ScheduleKey);
				Schedule.TaskStatus = BatchTaskStatus.HaltCancel;
				p_bHalted = true;
			}
			else
			{
				p_bHalted = false;
				// The message id is set only on this path; when the halt succeeds, the caller's
				// value is left as passed.
				p_sMessageId = "HaltNotRunning";
			}
			return result;
		}

		/// <summary>A halted run that is not in process and still has matching accounts to bill.</summary>
		public Result CheckIfResumeApplicable(ref bool p_bResumeApplicable)
		{
			Result result = Result.Success;
			p_bResumeApplicable = false;
			if (!Schedule.IsNullRec)
			{
				// Both statuses come from the stored schedule row; when the row is missing, resume
				// stays not applicable.
				DataTable table = Db.Query("SELECT TaskStatus, LastInvocationStatus FROM Schedule WHERE ScheduleKey = @p0", Schedule.ScheduleKey);
				if (table.Rows.Count > 0)
				{
					BatchTaskStatus status = (BatchTaskStatus)Converter.CastToInt(table.Rows[0][0]);
					BatchTaskLastInvocationStatus last = (BatchTaskLastInvocationStatus)Converter.CastToInt(table.Rows[0][1]);
					// These four last-invocation results count as halted: graceful, abort and
					// force cancels, and an error.
					bool halted = last == BatchTaskLastInvocationStatus.GracefullyCancelled || last == BatchTaskLastInvocationStatus.AbortCancel
						|| last == BatchTaskLastInvocationStatus.ForceCancel || last == BatchTaskLastInvocationStatus.Error;
					// The remaining accounts are those matching the criteria with neither a bill
					// nor an exception in this run, so resume is offered only while work is left.
					p_bResumeApplicable = halted && status != BatchTaskStatus.Processing && AccountsToCalculate(ProcessMode.Resume, null).Count > 0;
				}
			}
			return result;
		}

		public bool ValidateResumeBillRun()
		{
			bool resumeApplicable = false;
			CheckIfResumeApplicable(ref resumeApplicable);
			return resumeApplicable;
		}

		private BatchTaskStatus StoredTaskStatus()
		{
			// The status as stored, not as held in Schedule.
			return (BatchTaskStatus)Converter.CastToInt(Db.Scalar("SELECT TaskStatus FROM Schedule WHERE ScheduleKey = @p0", Schedule.ScheduleKey));
		}

		#endregion

		#region Processing

		/// <summary>Processes the chosen activities now (a run without schedule).</summary>
		public Result ProcessBillRun()
		{
			Result result = Result.Success;
			// No log is passed, so Process uses a log that discards its text.
			result += Process(ProcessMode.Activities, null, null);
			if (result.IsSuccess)
			{
				// Reloading refreshes the flags, counts and Bills that Process changed in the
				// database.
				result += LoadByKey();
			}
			return result;
		}

		/// <summary>Stores the run as an interim run without schedule and bills its one account now.</summary>
		public Result ProcessInterimBillRunForAccount()
		{
			Result result = Result.Success;
			// These settings are saved before processing, so the row exists as an interim run even
			// when processing fails.
			RunType = BillRunType.InterimBillRun;
			IsCalculating = true;
			if (InitiatedDateTime == NullDefault.DateTimeDefault)
			{
				InitiatedDateTime = DateTime.Now;
			}
			// Key 1 is the null schedule, and Halt reads the stored status only for a schedule
			// that is not the null record, so this run cannot be halted.
			Schedule = LoadSchedule(1);
			SaveRow();
			result += Process(ProcessMode.Activities, null, null);
			if (result.IsSuccess)
			{
				result += LoadByKey();
			}
			return result;
		}

		/// <summary>Removes these accounts' exceptions in the run and calculates them again.</summary>
		public Result ContinueBillRun(List<int> p_AccountKeys)
		{
			Result result = Result.Success;
			// A null or empty list does nothing and returns success.
			if (p_AccountKeys != null && p_AccountKeys.Count > 0)
			{
				result += Process(ProcessMode.Continue, p_AccountKeys, null);
				if (result.IsSuccess)
				{
					result += LoadByKey();
				}
			}
			return result;
		}

		/// <summary>The batch task's processing; a resume takes only the matching accounts not done yet.</summary>
		internal Result ProcessInBatch(bool resume, Action<string> log)
		{
			Result result = Result.Success;
			// A resume skips deleting old bills and exceptions and takes only the accounts that
			// have neither in this run.
			result += Process(resume ? ProcessMode.Resume : ProcessMode.Activities, null, log);
			return result;
		}

		/// <summary>
		/// The order is fixed: calculation, then mail-to refresh, posting and outputting. Each
		/// later step needs a successful result so far and checks Halt first. Once halted, the
		/// remaining steps are skipped, but the run is still saved and logged.
		/// </summary>
		private Result Process(ProcessMode mode, List<int> accountKeys, Action<string> log)
		{
			Result result = Result.Success;
			DateTime start = DateTime.Now;
			bool halted = false;
			// Resume and Continue always calculate; Activities calculates only when IsCalculating
			// is chosen, e.g. a run with only IsPosting set posts without calculating.
			bool calculating = mode != ProcessMode.Activities || IsCalculating;
			if (log == null)
			{
				log = text => { };
			}
			// A run without a key is inserted first, since every bill, exception and activity row
			// refers to its key.
			if (billRunKey <= 1)
			{
				SaveRow();
			}

			if (calculating)
			{
				result += Calculate(mode, accountKeys, log, ref halted);
			}
			// Continue only recalculates the given accounts and runs no other activity.
			if (mode != ProcessMode.Continue)
			{
				if (result.IsSuccess && IsRefreshBillMailToInfo && !Halt(ref halted, log))
				{
					// The activity stores the run's current bill count; no bill rows change in
					// this step.
					StoreActivity(BillRunActivityType.BillMailTo, DateTime.Now, CountBills(), log);
				}
				if (result.IsSuccess && IsPosting && !Halt(ref halted, log))
				{
					DateTime posting = DateTime.Now;
					// Only bills not reversed are posted; the update call's result is passed on as
					// the activity's bill count.
					int posted = Db.Execute("UPDATE Bill SET IsPosted = 1 WHERE BillRunKey = @p0 AND BillKey > 1 AND IsReversed = 0", billRunKey);
					IsPosted = true;
					// Posting without calculating in the same processing marks the run as
					// second-step posted.
					if (!calculating)
					{
						WasSecondStepPosted = true;
					}
					StoreActivity(BillRunActivityType.Posted, posting, posted, log);
				}
				if (result.IsSuccess && IsOutputting && !Halt(ref halted, log))
				{
					DateTime outputting = DateTime.Now;
					int outputted = Db.Execute("UPDATE Bill SET IsOutputted = 1 WHERE BillRunKey = @p0 AND BillKey > 1 AND IsReversed = 0", billRunKey);
					IsOutputted = true;
					StoreActivity(BillRunActivityType.Outputted, outputting, outputted, log);
				}
			}

			// A halted run keeps its flags, so a resume still does what was chosen.
			if (result.IsSuccess && !halted)
			{
				// Continue leaves the activity flags as they are, so a later full processing still
				// does them.
				if (mode != ProcessMode.Continue)
				{
					IsCalculating = false;
					IsRefreshBillMailToInfo = false;
					IsPosting = false;
					IsOutputting = false;
				}
				// A failed or halted processing leaves IsCalculated and TotalNumberOfBills alone
				// here, so the total keeps the expected count Calculate stored.
				IsCalculated = true;
				// Once done, the total becomes the actual bill count, e.g. 100 expected with 3
				// user exceptions gives 97.
				TotalNumberOfBills = CountBills();
			}
			// The average covers the whole processing, all steps included, and is stored even
			// after a halt or failure.
			RunAverageBPM = PerMinute(CountBills(), start, DateTime.Now);
			// This save writes the flags and counts changed above; until then IsPosted,
			// IsOutputted and the cleared flags exist only in memory.
			SaveRow();
			log("Bill run " + billRunKey + (halted ? " halted: " : " processed: ") + CountBills() + " bills, " + CountExceptions() + " exceptions.");
			return result;
		}

		/// <summary>Bills each account's unbilled charges; an account with none becomes a user exception.</summary>
		private Result Calculate(ProcessMode mode, List<int> accountKeys, Action<string> log, ref bool halted)
		{
			Result result = Result.Success;
			BillRunActivityType activityType = BillRunActivityType.Calculated;
			// A fresh calculation starts clean. When bills exist, the step is logged as a
			// recalculation and the bills are removed with their charges unbilled; then all of the
			// run's exceptions are cleared.
			if (mode == ProcessMode.Activities)
			{
				if (Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1", billRunKey)) > 0)
				{
					activityType = BillRunActivityType.Recalculated;
					RemoveBills();
				}
				// RemoveBills also clears exceptions, but this line covers a run that has
				// exceptions and no bills.
				Db.Execute("DELETE FROM BillRunException WHERE BillRunKey = @p0", billRunKey);
			}
			else if (mode == ProcessMode.Continue)
			{
				// Continue clears only the given accounts' exceptions; args start with the run
				// key, so the list is numbered from @p1.
				List<object> args = new List<object> { billRunKey };
				Db.Execute("DELETE FROM BillRunException WHERE BillRunKey = @p0 AND AccountKey IN (" + InList(accountKeys, args) + ")", args.ToArray());
			}

			List<int> accounts = AccountsToCalculate(mode, accountKeys);
			// The expected total is the bills already there plus the accounts still to take, e.g.
			// a resume with 40 bills and 60 accounts left gives 100. It is stored at once, so the
			// row shows the expected count during the loop.
			TotalNumberOfBills = CountBills() + accounts.Count;
			Db.Execute("UPDATE BillRun SET TotalNumberOfBills = @p0 WHERE BillRunKey = @p1", TotalNumberOfBills, billRunKey);
			log("Bill run " + billRunKey + ": calculating " + accounts.Count + " account(s).");

			DateTime start = DateTime.Now;
			int billed = 0;
			foreach (int accountKey in accounts)
			{
				// Halt is checked before each account, so a halt takes effect once the account in
				// progress finishes.
				if (Halt(ref halted, log))
				{
					break;
				}
				if (CalculateAccount(accountKey, log))
				{
					billed++;
				}
			}
			// The activity is stored even when halted, with the number of accounts billed so far;
			// accounts that became exceptions are not counted.
			StoreActivity(activityType, start, billed, log);
			return result;
		}

		private bool CalculateAccount(int accountKey, Action<string> log)
		{
			bool billed = false;
			try
			{
				// Count, sum and highest key of the account's unbilled charges, read once.
				DataRow charges = Db.Query("SELECT COUNT(*), TOTAL(Amount), MAX(ChargeKey) FROM Charge WHERE AccountKey = @p0 AND BillKey IS NULL", accountKey).Rows[0];
				if (Converter.CastToInt(charges[0]) == 0)
				{
					// U marks a user exception, listed by GetUserExceptions; the exception's bill
					// key is 1.
					AddException(accountKey, "No unbilled charges to bill.", "U");
				}
				else
				{
					decimal principal = Math.Round(Convert.ToDecimal(Converter.CastToDouble(charges[1])), 2);
					// The bill is inserted with an empty number and then numbered from its key,
					// e.g. key 42 gives B000042.
					int billKey = Db.Insert("INSERT INTO Bill (BillRunKey, AccountKey, BillNumber, Principal) VALUES (@p0, @p1, '', @p2)", billRunKey, accountKey, (double)principal);
					Db.Execute("UPDATE Bill SET BillNumber = @p0 WHERE BillKey = @p1", "B" + billKey.ToString("000000"), billKey);
					// Only charges up to the highest key read above are attached, so a charge
					// added after the read stays unbilled and the bill's principal matches its
					// charges.
					Db.Execute("UPDATE Charge SET BillKey = @p0 WHERE AccountKey = @p1 AND BillKey IS NULL AND ChargeKey <= @p2", billKey, accountKey, Converter.CastToInt(charges[2]));
					billed = true;
				}
			}
			catch (Exception e)
			{
				// Any exception becomes a system exception S carrying its message, and the loop
				// goes on with the next account.
				AddException(accountKey, e.Message, "S");
				log("Account " + accountKey + " failed: " + e.Message);
			}
			return billed;
		}

		/// <summary>
		/// The accounts a calculation takes: the interim run's account, the given ones not billed in
		/// this run (Continue), or those matching every criterion the run has (for a resume only those
		/// with neither a bill nor an exception in this run yet).
		/// </summary>
		private List<int> AccountsToCalculate(ProcessMode mode, List<int> accountKeys)
		{
			// The run key is always @p0, so the NOT EXISTS clauses can use it; each criterion
			// value or list key takes the next number.
			List<object> args = new List<object> { billRunKey };
			// The left join keeps accounts without a route, though a route criterion then filters
			// them out.
			string sql = "SELECT a.AccountKey FROM Account a LEFT JOIN Route r ON r.RouteKey = a.RouteKey WHERE a.AccountKey > 1";
			if (mode == ProcessMode.Continue)
			{
				sql += " AND a.AccountKey IN (" + InList(accountKeys, args) + ")"
					+ " AND NOT EXISTS (SELECT 1 FROM Bill b WHERE b.BillRunKey = @p0 AND b.AccountKey = a.AccountKey)";
			}
			else
			{
				// An interim run, or a run with an account set, takes only that account and
				// ignores all other criteria.
				if (RunType == BillRunType.InterimBillRun || Account.AccountKey > 1)
				{
					sql += Criterion("a.AccountKey", Account.AccountKey, args);
				}
				else
				{
					// A code of zero length adds no condition. For example, cycle C1 and class R
					// give "a.CycleCode = @p1 COLLATE NOCASE" and "a.AccountClass = @p2 COLLATE
					// NOCASE".
					sql += Criterion("a.CycleCode", Code(BillingCycle), args) + Criterion("r.RouteId", (Route.RouteId ?? NullDefault.StringDefault).Trim(), args)
						+ Criterion("a.AccountArea", Code(AccountArea), args) + Criterion("a.AccountClass", Code(AccountClass), args)
						+ Criterion("a.BillingStatus", Code(BillingStatus), args) + (IsPreselected ? " AND a.IsPreselected = 1" : NullDefault.StringDefault);
				}
				if (mode == ProcessMode.Resume)
				{
					sql += " AND NOT EXISTS (SELECT 1 FROM Bill b WHERE b.BillRunKey = @p0 AND b.AccountKey = a.AccountKey)"
						+ " AND NOT EXISTS (SELECT 1 FROM BillRunException x WHERE x.BillRunKey = @p0 AND x.AccountKey = a.AccountKey)";
				}
			}
			// Ordering by key keeps calculation and resume in the same account order.
			return Db.Query(sql + " ORDER BY a.AccountKey", args.ToArray()).Rows.Cast<DataRow>().Select(row => Converter.CastToInt(row[0])).ToList();
		}

		/// <summary>A condition on a column when the value is given (codes compare without case).</summary>
		private static string Criterion(string column, object value, List<object> args)
		{
			// Non-text values such as account keys always add a condition and compare exactly;
			// only text of zero length is skipped.
			string text = value as string;
			if (text != null && text.Length == 0)
			{
				return NullDefault.StringDefault;
			}
			args.Add(value);
			// The parameter number is the position just added, e.g. with args [run key, 'C1'] the
			// condition uses @p1.
			return " AND " + column + " = @p" + (args.Count - 1) + (text != null ? " COLLATE NOCASE" : NullDefault.StringDefault);
		}

		private static string InList(List<int> keys, List<object> args)
		{
			List<string> names = new List<string>();
			foreach (int key in keys ?? new List<int>())
			{
				args.Add(key);
				names.Add("@p" + (args.Count - 1));
			}
			// A null or empty list gives IN (NULL), which matches no row; keys 7 and 9 after the
			// run key give '@p1, @p2'.
			return names.Count == 0 ? "NULL" : string.Join(", ", names);
		}

		/// <summary>True once the stored task status of the run's schedule asks for a halt.</summary>
		private bool Halt(ref bool halted, Action<string> log)
		{
			// Once halted, the flag stays set and the status is not read again; the null schedule
			// never halts.
			if (!halted && !Schedule.IsNullRec)
			{
				BatchTaskStatus status = StoredTaskStatus();
				// HaltCancel, set by HaltThisRun, and Halting both stop the processing.
				if (status == BatchTaskStatus.HaltCancel || status == BatchTaskStatus.Halting)
				{
					halted = true;
					log("Bill run " + billRunKey + ": halt requested.");
				}
			}
			return halted;
		}

		private void StoreActivity(BillRunActivityType activityType, DateTime start, int bills, Action<string> log)
		{
			DateTime stop = DateTime.Now;
			// The stop time is taken when storing, so the activity spans from the given start to
			// now.
			Db.Insert("INSERT INTO BillRunActivity (BillRunKey, ActivityType, StartDateTime, StopDateTime, AverageBPM, RunBy) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				billRunKey, activityType, Db.Text(start), Db.Text(stop), PerMinute(bills, start, stop), RunByEmployee());
			log("Bill run " + billRunKey + ": " + activityType + ", " + bills + " bill(s).");
		}

		/// <summary>Bills per minute; the elapsed time counts as at least one second.</summary>
		private static double PerMinute(int bills, DateTime start, DateTime stop)
		{
			// Bills divided by elapsed minutes, rounded to two places: 300 bills in 120 seconds
			// give 150, and 5 bills in 0.4 seconds count as one second and give 300.
			return Math.Round(bills / (Math.Max((stop - start).TotalSeconds, 1) / 60), 2);
		}

		/// <summary>The signed-in user's employee, else the one who initiated the run.</summary>
		private int RunByEmployee()
		{
			IAccessUserBase user = UserInfo as IAccessUserBase;
			int employeeId = user != null && user.Employee != null ? user.Employee.EmployeeID : 0;
			// An employee id of 1 or less falls back to the initiator, and an initiator id of 1 or
			// less becomes 1.
			return NullKey(employeeId > 1 ? employeeId : InitiatedBy.EmployeeID);
		}

		private void AddException(int accountKey, string message, string exceptionType)
		{
			// Exceptions always carry bill key 1 and the time they were added.
			Db.Insert("INSERT INTO BillRunException (BillRunKey, AccountKey, BillKey, Message, ExceptionType, Adddttm) VALUES (@p0, @p1, 1, @p2, @p3, @p4)",
				billRunKey, accountKey, message, exceptionType, Db.Text(DateTime.Now));
		}

		/// <summary>Returns the bills' charges to unbilled and deletes the bills and exceptions of the run.</summary>
		private void RemoveBills()
		{
			// Charges are returned to unbilled before the bills are deleted, since the subquery
			// needs the bill rows to find them.
			Db.Execute("UPDATE Charge SET BillKey = NULL WHERE BillKey IN (SELECT BillKey FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1)", billRunKey);
			Db.Execute("DELETE FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1", billRunKey);
			Db.Execute("DELETE FROM BillRunException WHERE BillRunKey = @p0", billRunKey);
		}

		private int CountBills()
		{
			// Reversed bills are left out, as in NumberOfBillsInRun.
			return Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1 AND IsReversed = 0", billRunKey));
		}

		private int CountExceptions()
		{
			return Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM BillRunException WHERE BillRunKey = @p0", billRunKey));
		}

		/// <summary>stop = the latest activity stop, minutes = the activities' durations added up.</summary>
		public Result GetTotalTimeElapsed(ref DateTime p_dtStopTime, ref double p_dRunTimeMinutes)
		{
			Result result = Result.Success;
			double minutes = 0;
			DateTime latest = NullDefault.DateTimeDefault;
			// Only finished activities count, and their durations are added up, so overlapping
			// activities count twice.
			foreach (DataRow row in Db.Query("SELECT StartDateTime, StopDateTime FROM BillRunActivity WHERE BillRunKey = @p0 AND StopDateTime IS NOT NULL", billRunKey).Rows)
			{
				DateTime stop = Db.Date(row[1]);
				minutes += (stop - Db.Date(row[0])).TotalMinutes;
				if (stop > latest)
				{
					latest = stop;
				}
			}
			// With no finished activity, the caller's stop time is left as passed and minutes is
			// 0; e.g. 10:00–10:05 and 10:05–10:07 give 7 minutes and a stop of 10:07.
			if (latest != NullDefault.DateTimeDefault)
			{
				p_dtStopTime = latest;
			}
			p_dRunTimeMinutes = minutes;
			return result;
		}

		#endregion

		#region Reverse, undo and checks

		/// <summary>True unless a later run has a bill for an account this run billed.</summary>
		public Result CheckBillLatest(ref bool p_bLatest)
		{
			Result result = Result.Success;
			// A later run means a higher BillRunKey; reversed bills count on both sides.
			p_bLatest = Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Bill mine JOIN Bill later ON later.AccountKey = mine.AccountKey AND later.BillRunKey > mine.BillRunKey "
				+ "WHERE mine.BillRunKey = @p0 AND mine.BillKey > 1", billRunKey)) == 0;
			return result;
		}

		public Result CheckBillReversed(ref bool p_bReversed)
		{
			Result result = Result.Success;
			p_bReversed = Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1 AND IsReversed = 1", billRunKey)) > 0;
			return result;
		}

		public Result BillIsInDelinquent(ref bool p_bDelinquent)
		{
			Result result = Result.Success;
			// Any bill of the run with IsDelinquent 1 counts, reversed ones included.
			p_bDelinquent = Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1 AND IsDelinquent = 1", billRunKey)) > 0;
			return result;
		}

		/// <summary>Large: more bills than the setting LargeBillRunLimit (100 when unset).</summary>
		public Result EvaluateReverseUndoProcessType(ref bool p_bLargeBillRun)
		{
			Result result = Result.Success;
			string setting = ServerApplication.Setting("LargeBillRunLimit");
			int limit = string.IsNullOrEmpty(setting) ? DefaultLargeBillRunLimit : Converter.CastToInt(setting);
			// Every bill counts, reversed ones too, and the count must exceed the limit: with the
			// default, 100 bills is not large and 101 is.
			p_bLargeBillRun = Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND BillKey > 1", billRunKey)) > limit;
			return result;
		}

		public Result ReverseAllBills()
		{
			Result result = Result.Success;
			// Bills stay in the run, marked reversed; after the reload NumberOfBillsInRun and
			// PrincipalTotal read 0, since both leave reversed bills out.
			Db.Execute("UPDATE Bill SET IsReversed = 1 WHERE BillRunKey = @p0 AND BillKey > 1", billRunKey);
			Db.Execute("UPDATE BillRun SET IsReversed = 1 WHERE BillRunKey = @p0", billRunKey);
			IsReversed = true;
			LoadCounts();
			return result;
		}

		/// <summary>Deletes the run's bills (their charges unbilled again) and exceptions; the run stays, no longer posted or output.</summary>
		public Result UndoBillRun()
		{
			Result result = Result.Success;
			// Charges go back to unbilled, so a later calculation can bill them again.
			RemoveBills();
			// IsCalculated and the activity flags are left as they are.
			Db.Execute("UPDATE BillRun SET IsPosted = 0, IsOutputted = 0, WasSecondStepPosted = 0, TotalNumberOfBills = 0 WHERE BillRunKey = @p0", billRunKey);
			IsPosted = false;
			IsOutputted = false;
			WasSecondStepPosted = false;
			TotalNumberOfBills = 0;
			LoadCounts();
			return result;
		}

		#endregion

		#region Grids

		/// <summary>The run's bills, filled at once.</summary>
		public Result LoadBillsInBillRun(ref DataSetPager p_Pager)
		{
			Result result = Result.Success;
			// Copying the key into a local fixes the query to this run even if BillRunKey changes
			// before the pager runs it.
			int key = billRunKey;
			p_Pager = new DataSetPager(new DataTablePager(() => Db.Query(
				"SELECT b.BillKey, b.BillNumber, b.AccountKey, a.AccountNumber, a.Name AS AccountName, b.Principal, b.IsPosted, b.IsOutputted, b.IsReversed "
				+ "FROM Bill b LEFT JOIN Account a ON a.AccountKey = b.AccountKey WHERE b.BillRunKey = @p0 AND b.BillKey > 1 ORDER BY b.BillKey", key)));
			// Only the first table is filled, and at once.
			p_Pager.Tables[0].Fill();
			return result;
		}

		public DataTable GetUserExceptions()
		{
			// U exceptions: accounts that had no unbilled charges.
			return Db.Query("SELECT x.ExceptionKey, x.AccountKey, a.AccountNumber, x.BillKey, x.Message, x.Adddttm "
				+ "FROM BillRunException x LEFT JOIN Account a ON a.AccountKey = x.AccountKey WHERE x.BillRunKey = @p0 AND x.ExceptionType = 'U' ORDER BY x.ExceptionKey", billRunKey);
		}

		/// <summary>The system exceptions, not filled yet.</summary>
		public FreeFormPager GetSystemExceptions()
		{
			int key = billRunKey;
			// S exceptions are the per-account failures caught in CalculateAccount; the captured
			// key pins the query to this run.
			return new FreeFormPager(() => Db.Query("SELECT x.ExceptionKey, x.BillKey, b.BillNumber, x.AccountKey, a.AccountNumber, x.Adddttm, x.Message AS ErrorMessage "
				+ "FROM BillRunException x LEFT JOIN Bill b ON b.BillKey = x.BillKey LEFT JOIN Account a ON a.AccountKey = x.AccountKey "
				+ "WHERE x.BillRunKey = @p0 AND x.ExceptionType = 'S' ORDER BY x.ExceptionKey", key));
		}

		/// <summary>The batch log lines of the run's schedule.</summary>
		public DataTable LoadBatchManagerLog()
		{
			// ScheduleKey > 1 keeps the null schedule's lines out, so a run without a schedule
			// shows none.
			return Db.Query("SELECT LogDateTime, Message FROM BatchLog WHERE ScheduleKey = @p0 AND ScheduleKey > 1 ORDER BY BatchLogKey", Schedule.ScheduleKey);
		}

		#endregion
	}
}
