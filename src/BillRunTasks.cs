using System;
using Welririx.Core;
using Welririx.Core.BatchProcessing;

namespace Welririx.Billing
{
	/// <summary>Batch task of a bill run: processes the run its BillRunTaskCondition names (a resume only the accounts not done yet).</summary>
	public class BillRunSchedule : BatchTask
	{
		public override Result Execute()
		{
			Result result = Result.Success;
			BillRunTaskCondition condition = Schedule.Task.GetCondition<BillRunTaskCondition>(0);
			BillRun billRun;
			result += BillRunTasks.LoadBillRun(condition.BillRunKey, out billRun);
			if (result.IsSuccess)
			{
				billRun.IsResumeMode = condition.IsResumeMode;
				Log("Bill run " + billRun.BillRunKey + (condition.IsResumeMode ? " resumed." : " started."));
				result += billRun.ProcessInBatch(condition.IsResumeMode, Log);
				if (condition.IsResumeMode)
				{
					// The next run of this task is a normal one again.
					condition.IsResumeMode = false;
					Schedule.Task.SetCondition(condition, billRun.BillRunKey);
					result += Schedule.Task.Update();
				}
			}
			return result;
		}
	}

	/// <summary>Batch task that undoes the run whose key is the task condition.</summary>
	public class UndoBillRun : BatchTask
	{
		public override Result Execute()
		{
			Result result = Result.Success;
			BillRun billRun;
			result += BillRunTasks.LoadBillRun(BillRunTasks.KeyOf(Schedule.Task), out billRun);
			if (result.IsSuccess)
			{
				result += billRun.UndoBillRun();
				Log("Bill run " + billRun.BillRunKey + " undone.");
			}
			return result;
		}
	}

	/// <summary>Batch task that reverses the bills of the run whose key is the task condition.</summary>
	public class ReverseBillRun : BatchTask
	{
		public override Result Execute()
		{
			Result result = Result.Success;
			BillRun billRun;
			result += BillRunTasks.LoadBillRun(BillRunTasks.KeyOf(Schedule.Task), out billRun);
			if (result.IsSuccess)
			{
				result += billRun.ReverseAllBills();
				Log("Bill run " + billRun.BillRunKey + " reversed.");
			}
			return result;
		}
	}

	internal static class BillRunTasks
	{
		/// <summary>The run key of a task condition: the plain key text, or a BillRunTaskCondition.</summary>
		public static int KeyOf(ITask task)
		{
			int key = Converter.CastToInt(task.Condition);
			return key > 0 ? key : task.GetCondition<BillRunTaskCondition>(0).BillRunKey;
		}

		public static Result LoadBillRun(int billRunKey, out BillRun billRun)
		{
			Result result = Result.Success;
			billRun = new BillRun { AutoLoad = false };
			billRun.BillRunKey = billRunKey;
			result += billRun.LoadByKey();
			if (billRunKey <= 1 || result.IsNoDataFound)
			{
				result += Result.Failure("Bill run " + billRunKey + " not found.");
			}
			return result;
		}
	}
}
