/*
 * Declares the billing enums, the interfaces through which bill types, bill-run activities and
 * bill runs are used, and the condition record of the bill-run batch tasks. The run types take
 * character codes as values and give some codes two names, so a long name and its short twin parse
 * to the same value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;
using Welririx.MeterManagement.Water;

namespace Welririx.Billing
{
	/// <summary>
	/// Run types. The create page names them by their long names, the lookup by their short names
	/// and their characters, so twins share one value.
	/// </summary>
	public enum BillRunType
	{
		/// <summary>
		/// Each value is the code of its character: NA is 'N', that is 78, so casting a stored
		/// character such as 'U' gives UtilityRun.
		/// </summary>
		NA = 'N',
		UtilityRun = 'U',
		InterimBillRun = 'I',
		CDRBillRun = 'D',
		All = 'A',
		Calc = 'C',
		/// <summary>
		/// Utility, CDR and Interim carry the same values as the long names, so comparisons match
		/// either name; which name ToString returns for a shared value is not defined by .NET.
		/// </summary>
		Utility = UtilityRun,
		CDR = CDRBillRun,
		Interim = InterimBillRun,
		Test = 'T',
		ReverseBillRun = 'R',
		UndoBillRun = 'X'
	}

	/// <summary>
	/// None also means any family in BillTypeCollection.LoadBillTypes.
	/// </summary>
	public enum BillingFamily { None = 0, CDR = 1, Utility = 2 }

	/// <summary>
	/// Fill casts the stored number directly, so a number outside 1 to 7 gives an unnamed value,
	/// not an error.
	/// </summary>
	public enum BillRunActivityType { Calculated = 1, Recalculated = 2, BillMailTo = 3, Posted = 4, Outputted = 5, BillBalances = 6, Final = 7 }

	public interface IBillTypeBase
	{
		int BillTypeKey { get; set; }
		string BillType { get; set; }
		BillingFamily BillingFamily { get; set; }
		bool IsInterimType { get; set; }
	}

	public interface IBillType : IBillTypeBase, IComponent { }

	public interface IBillTypeCollection
	{
		/// <summary>Active bill types of a family with the given name (all names when empty); p_iFilter 1 = active only, 2 = no interim types, 3 = both.</summary>
		Result LoadBillTypes(string p_sBillType, BillingFamily p_eFamily, int p_iFilter);
		/// <summary>Bill types with the given name and status.</summary>
		Result LoadBillTypes(string p_sBillType, string p_sStatus);
		Result LoadInterimBillTypes();
	}

	public interface IBillRunActivityBase
	{
		int BillRunActivityKey { get; set; }
		BillRunActivityType ActivityType { get; set; }
		DateTime StartDateTime { get; set; }
		DateTime StopDateTime { get; set; }
		double AverageBPM { get; set; }
	}

	public interface IBillRunActivity : IBillRunActivityBase { }

	/// <summary>
	/// BillRunActivityCollection supplies Count and the enumeration through its base class.
	/// </summary>
	public interface IBillRunActivityCollection : IEnumerable
	{
		int BillRun { get; set; }
		int Count { get; }
		Result LoadBillRunActivityCollection(int p_iBillRunKey);
		/// <summary>The activities with these keys, or every activity of BillRun when the list is empty.</summary>
		Result LoadHistoricalBillRunActivities(ArrayList p_arrBillRunActivityKeys);
	}

	public interface IBillCollection { }

	public interface IBillRunBase
	{
		int BillRunKey { get; set; }
		BillRunType RunType { get; set; }
		string Description { get; set; }
		IBillType BillType { get; set; }
		/// <summary>
		/// Account, Route and the code lookups are read-only here; only BillType can be replaced
		/// through this interface.
		/// </summary>
		IAccount Account { get; }
		IRoute Route { get; }
		IComponentCode BillingCycle { get; }
		IComponentCode AccountArea { get; }
		IComponentCode AccountClass { get; }
		IComponentCode BillingStatus { get; }
		bool IsPreselected { get; set; }
		DateTime BillDate { get; set; }
		DateTime DueDate { get; set; }
		DateTime BillingPeriodFromDate { get; set; }
		DateTime BillingPeriodToDate { get; set; }
		int CommitNumber { get; set; }
		IEmployee InitiatedBy { get; }
		DateTime InitiatedDateTime { get; set; }
		double RunAverageBPM { get; set; }
		bool IsCalculating { get; set; }
		ISchedule Schedule { get; }
		int TotalNumberOfBills { get; }
		int NumberOfBillsInRun { get; }
	}

	public interface IBillRun : IBillRunBase, IComponent, IReadOnlyComponent
	{
		bool AutoLoad { get; set; }
		bool IsCalculated { get; set; }
		bool IsRefreshBillMailToInfo { get; set; }
		bool IsPosting { get; set; }
		bool IsOutputting { get; set; }
		bool IsPosted { get; }
		bool IsFullyPosted { get; }
		bool IsOutputted { get; }
		bool IsReversed { get; }
		bool WasSecondStepPosted { get; }
		bool IsProcessing { get; }
		/// <summary>
		/// BillRunSchedule sets this from its task condition before processing the run.
		/// </summary>
		bool IsResumeMode { get; set; }
		int NumberOfExceptions { get; }
		decimal PrincipalTotal { get; }
		ICollection Bills { get; }

		Result GetBillingBatchManagerConfigInfo(string p_sNode, ref Hashtable p_htConfigInfo);
		Result ScheduleBillRun(int p_iCommitNumber);
		Result UpdateBillRunSchedule();
		Result ProcessBillRun();
		Result ProcessInterimBillRunForAccount();
		Result ContinueBillRun(List<int> p_AccountKeys);
		Result GetTotalTimeElapsed(ref DateTime p_dtStopTime, ref double p_dRunTimeMinutes);
		Result HaltThisRun(ref string p_sMessageId, ref bool p_bHalted);
		bool ValidateResumeBillRun();
		Result CheckIfResumeApplicable(ref bool p_bResumeApplicable);
		Result CheckBillLatest(ref bool p_bLatest);
		Result CheckBillReversed(ref bool p_bReversed);
		Result BillIsInDelinquent(ref bool p_bDelinquent);
		Result EvaluateReverseUndoProcessType(ref bool p_bLargeBillRun);
		Result ReverseAllBills();
		Result UndoBillRun();
		Result LoadBillsInBillRun(ref DataSetPager p_Pager);
		DataTable GetUserExceptions();
		FreeFormPager GetSystemExceptions();
		DataTable LoadBatchManagerLog();
	}

	/// <summary>The condition of a bill-run batch task.</summary>
	public class BillRunTaskCondition
	{
		/// <summary>
		/// BillRunTasks.KeyOf uses this key when the task condition text is not a positive number;
		/// BillRunSchedule also reads IsResumeMode and resets it to false after a resumed run.
		/// </summary>
		public int BillRunKey { get; set; }
		public bool IsResumeMode { get; set; }
	}
}
