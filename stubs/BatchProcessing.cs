// Stand-in for the maker's batch server (Welririx.Core.BatchProcessing): schedules, tasks, time
// schedules and servers in the database, and a batch manager that runs a run-now task at once,
// in-process, recording what a batch server would (task status, last invocation, log lines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.BatchProcessing
{
	/// <summary>Task status; the two screens name some values twice.</summary>
	public enum BatchTaskStatus
	{
		NA = 0, Enqueued = 0, Active = 1, Processing = 1, Initializing = 2, StartingProcess = 2,
		Complete = 3, Halting = 4, Halted = 5, HaltCancel = 5, ScheduledThroughManager = 6
	}

	public enum BatchTaskLastInvocationStatus
	{
		NA = 0, Success = 1, Succeeded = 1, Failed = 2, FailedMaxTimes = 2, Canceled = 3, GracefullyCancelled = 3,
		TimedOut = 4, Rescheduled = 5, FailedWillRetry = 6, InProcess = 7, AbortCancel = 8, ForceCancel = 9,
		Terminated = 10, WarningCancel = 11, Error = 12
	}

	public enum BatchScheduleStatus { Active = 1, OnHold = 2 }
	public enum TimeScheduleType { OnceOnly = 1, Immediate = 2 }
	public enum WeekOfMonth { NA = 0 }

	public interface ITimeScheduleBase
	{
		int TimeScheduleKey { get; set; }
		DateTime StartingDate { get; set; }
		DateTime NextScheduleDate { get; set; }
		TimeScheduleType ScheduleType { get; set; }
		WeekOfMonth WeekOfMonth { get; set; }
	}

	public interface ITimeSchedule : ITimeScheduleBase { Result Add(); }

	public interface ITaskBase
	{
		int TaskKey { get; set; }
		string TaskName { get; set; }
		string TaskType { get; set; }
		string Moniker { get; set; }
		string Condition { get; set; }
	}

	public interface ITask : ITaskBase
	{
		Result Add();
		Result Update();
		T GetCondition<T>(int key) where T : new();
		void SetCondition<T>(T condition, int key);
		Result ScheduleToRun(DateTime start, int key, ISchedule schedule);
	}

	public interface IServerBase
	{
		int ServerKey { get; set; }
	}

	public interface IServer : IServerBase { bool IsDefault { get; } }

	public interface IServerCollection : IEnumerable
	{
		Result Load();
		IServer this[int index] { get; }
	}

	public interface IScheduleBase
	{
		int ScheduleKey { get; set; }
		ITimeSchedule TimeSchedule { get; }
		ITask Task { get; }
		IServer Server { get; }
		BatchScheduleStatus ScheduleStatus { get; set; }
		BatchTaskStatus TaskStatus { get; set; }
		BatchTaskLastInvocationStatus LastInvocationStatus { get; set; }
	}

	public interface ISchedule : IScheduleBase
	{
		bool IsNullRec { get; }
		Result Add();
		Result Update();
		Result LoadByKey();
	}

	public class TimeSchedule : Component, ITimeSchedule
	{
		public int TimeScheduleKey { get; set; }
		public DateTime StartingDate { get; set; }
		public DateTime NextScheduleDate { get; set; }
		public TimeScheduleType ScheduleType { get; set; }
		public WeekOfMonth WeekOfMonth { get; set; }
		protected override int Key { get { return TimeScheduleKey; } set { TimeScheduleKey = value; } }

		public override Result LoadByKey()
		{
			DataTable t = Db.Query("SELECT StartingDate, NextScheduleDate, ScheduleType FROM TimeSchedule WHERE TimeScheduleKey = @p0", TimeScheduleKey);
			if (t.Rows.Count == 0) return Result.NoDataFound;
			StartingDate = Db.Date(t.Rows[0][0]);
			NextScheduleDate = Db.Date(t.Rows[0][1]);
			ScheduleType = (TimeScheduleType)Converter.CastToInt(t.Rows[0][2]);
			IsLoaded = true;
			return Result.Success;
		}

		public Result Add()
		{
			TimeScheduleKey = Db.Insert("INSERT INTO TimeSchedule (StartingDate, NextScheduleDate, ScheduleType) VALUES (@p0, @p1, @p2)", Db.Text(StartingDate), Db.Text(NextScheduleDate), ScheduleType);
			return Result.Success;
		}

		public override Result Update()
		{
			if (TimeScheduleKey <= 1) return Add();
			Db.Execute("UPDATE TimeSchedule SET StartingDate = @p0, NextScheduleDate = @p1, ScheduleType = @p2 WHERE TimeScheduleKey = @p3", Db.Text(StartingDate), Db.Text(NextScheduleDate), ScheduleType, TimeScheduleKey);
			return Result.Success;
		}
	}

	public class Task : Component, ITask
	{
		public int TaskKey { get; set; }
		public string TaskName { get; set; }
		public string TaskType { get; set; }
		public string Moniker { get; set; }
		public string Condition { get; set; }
		protected override int Key { get { return TaskKey; } set { TaskKey = value; } }
		public Task() { TaskName = ""; TaskType = ""; Moniker = ""; Condition = ""; }

		public override Result LoadByKey()
		{
			DataTable t = Db.Query("SELECT TaskName, TaskType, Moniker, Condition FROM Task WHERE TaskKey = @p0", TaskKey);
			if (t.Rows.Count == 0) return Result.NoDataFound;
			TaskName = Converter.CastToString(t.Rows[0][0]);
			TaskType = Converter.CastToString(t.Rows[0][1]);
			Moniker = Converter.CastToString(t.Rows[0][2]);
			Condition = Converter.CastToString(t.Rows[0][3]);
			IsLoaded = true;
			return Result.Success;
		}

		public Result Add()
		{
			TaskKey = Db.Insert("INSERT INTO Task (TaskName, TaskType, Moniker, Condition) VALUES (@p0, @p1, @p2, @p3)", TaskName, TaskType, Moniker, Condition);
			return Result.Success;
		}

		public override Result Update()
		{
			if (TaskKey <= 1) return Add();
			Db.Execute("UPDATE Task SET TaskName = @p0, TaskType = @p1, Moniker = @p2, Condition = @p3 WHERE TaskKey = @p4", TaskName, TaskType, Moniker, Condition, TaskKey);
			return Result.Success;
		}

		/// <summary>The condition is kept as "Name=Value;…" over the condition's public properties.</summary>
		public T GetCondition<T>(int key) where T : new()
		{
			T condition = new T();
			foreach (string pair in (Condition ?? "").Split(';'))
			{
				string[] nv = pair.Split('=');
				var property = nv.Length == 2 ? typeof(T).GetProperty(nv[0]) : null;
				if (property != null) property.SetValue(condition, Convert.ChangeType(nv[1], property.PropertyType), null);
			}
			return condition;
		}

		public void SetCondition<T>(T condition, int key)
		{
			Condition = string.Join(";", typeof(T).GetProperties().Select(p => p.Name + "=" + p.GetValue(condition, null)));
		}

		/// <summary>Schedules the task once, for the given start; it stays scheduled until then.</summary>
		public Result ScheduleToRun(DateTime start, int key, ISchedule schedule)
		{
			schedule.TimeSchedule.StartingDate = start;
			schedule.TimeSchedule.NextScheduleDate = start;
			schedule.TimeSchedule.ScheduleType = TimeScheduleType.OnceOnly;
			schedule.ScheduleStatus = BatchScheduleStatus.Active;
			schedule.TaskStatus = BatchTaskStatus.Enqueued;
			return schedule.Update();
		}
	}

	public class Server : IServer
	{
		public int ServerKey { get; set; }
		public bool IsDefault { get; set; }
	}

	public class ServerCollection : Component, IServerCollection
	{
		private readonly List<IServer> servers = new List<IServer>();
		protected override int Key { get { return 0; } set { } }
		public IServer this[int index] { get { return servers[index]; } }
		public IEnumerator GetEnumerator() { return servers.GetEnumerator(); }

		public Result Load()
		{
			servers.Clear();
			foreach (DataRow row in Db.Query("SELECT ServerKey, IsDefault FROM Server WHERE ServerKey > 1 ORDER BY ServerKey").Rows)
				servers.Add(new Server { ServerKey = Converter.CastToInt(row[0]), IsDefault = Converter.CastToInt(row[1]) == 1 });
			return Result.Success;
		}

		public override Result LoadByKey() { return Load(); }
	}

	public class Schedule : Component, ISchedule
	{
		public int ScheduleKey { get; set; }
		public ITimeSchedule TimeSchedule { get; set; }
		public ITask Task { get; set; }
		public IServer Server { get; set; }
		public BatchScheduleStatus ScheduleStatus { get; set; }
		public BatchTaskStatus TaskStatus { get; set; }
		public BatchTaskLastInvocationStatus LastInvocationStatus { get; set; }
		protected override int Key { get { return ScheduleKey; } set { ScheduleKey = value; } }

		public Schedule()
		{
			TimeSchedule = new TimeSchedule();
			Task = new Task();
			Server = new Server();
		}

		public override Result LoadByKey()
		{
			DataTable t = Db.Query("SELECT TaskKey, TimeScheduleKey, ServerKey, ScheduleStatus, TaskStatus, LastInvocationStatus FROM Schedule WHERE ScheduleKey = @p0", ScheduleKey);
			if (t.Rows.Count == 0) return Result.NoDataFound;
			DataRow row = t.Rows[0];
			Task = new Task { TaskKey = Converter.CastToInt(row[0]) };
			TimeSchedule = new TimeSchedule { TimeScheduleKey = Converter.CastToInt(row[1]) };
			Server = new Server { ServerKey = Converter.CastToInt(row[2]) };
			ScheduleStatus = (BatchScheduleStatus)Converter.CastToInt(row[3]);
			TaskStatus = (BatchTaskStatus)Converter.CastToInt(row[4]);
			LastInvocationStatus = (BatchTaskLastInvocationStatus)Converter.CastToInt(row[5]);
			((Task)Task).LoadByKey();
			((TimeSchedule)TimeSchedule).LoadByKey();
			IsLoaded = true;
			return Result.Success;
		}

		public Result Add()
		{
			if (TimeSchedule.TimeScheduleKey <= 1) TimeSchedule.Add();
			if (Task.TaskKey <= 1) Task.Add();
			ScheduleKey = Db.Insert("INSERT INTO Schedule (TaskKey, TimeScheduleKey, ServerKey, ScheduleStatus, TaskStatus, LastInvocationStatus) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				Task.TaskKey, TimeSchedule.TimeScheduleKey, Server.ServerKey, ScheduleStatus, TaskStatus, LastInvocationStatus);
			return Result.Success;
		}

		/// <summary>Saves the schedule with its time schedule and task (a new one when it has no key yet).</summary>
		public override Result Update()
		{
			if (ScheduleKey <= 1) return Add();
			((Component)TimeSchedule).Update();
			Task.Update();
			Db.Execute("UPDATE Schedule SET TaskKey = @p0, TimeScheduleKey = @p1, ServerKey = @p2, ScheduleStatus = @p3, TaskStatus = @p4, LastInvocationStatus = @p5 WHERE ScheduleKey = @p6",
				Task.TaskKey, TimeSchedule.TimeScheduleKey, Server.ServerKey, ScheduleStatus, TaskStatus, LastInvocationStatus, ScheduleKey);
			return Result.Success;
		}
	}

	/// <summary>Base of a batch task that the batch manager creates by its moniker.</summary>
	public abstract class BatchTask
	{
		public ISchedule Schedule { get; internal set; }
		public abstract Result Execute();

		public void Log(string message)
		{
			BatchManagerProxy.Log(Schedule, message);
		}
	}

	/// <summary>Stands in for the batch server: a task whose start has come runs at once, in-process.</summary>
	public static class BatchManagerProxy
	{
		public static void Log(ISchedule schedule, string message)
		{
			Db.Execute("INSERT INTO BatchLog (ScheduleKey, TaskKey, LogDateTime, Message) VALUES (@p0, @p1, @p2, @p3)", schedule.ScheduleKey, schedule.Task.TaskKey, Db.Text(DateTime.Now), message);
		}

		public static void EnqueueWelririxBatchTask(int key, ISchedule schedule)
		{
			EnqueueWelririxBatchTask(schedule);
		}

		public static void EnqueueWelririxBatchTask(ISchedule schedule)
		{
			if (schedule.ScheduleKey <= 1) return;
			schedule.LoadByKey();
			if (schedule.TimeSchedule.StartingDate > DateTime.Now.AddSeconds(5))
			{
				schedule.TaskStatus = BatchTaskStatus.Enqueued;
				schedule.Update();
				return;
			}
			Type type = ServerApplication.FindType(schedule.Task.Moniker);
			schedule.TaskStatus = BatchTaskStatus.Processing;
			schedule.LastInvocationStatus = BatchTaskLastInvocationStatus.InProcess;
			schedule.Update();
			Log(schedule, "Task " + schedule.Task.TaskName + " started.");
			Result result;
			try
			{
				BatchTask task = (BatchTask)Activator.CreateInstance(type);
				task.Schedule = schedule;
				result = task.Execute();
			}
			catch (Exception e)
			{
				result = new Result(null, 1, ResultSeverity.Error, e.Message, e);
			}
			BatchTaskStatus status = (BatchTaskStatus)Converter.CastToInt(Db.Scalar("SELECT TaskStatus FROM Schedule WHERE ScheduleKey = @p0", schedule.ScheduleKey));
			schedule.TaskStatus = BatchTaskStatus.Complete;
			schedule.LastInvocationStatus = status == BatchTaskStatus.HaltCancel || status == BatchTaskStatus.Halting ? BatchTaskLastInvocationStatus.GracefullyCancelled
				: result.IsSuccess ? BatchTaskLastInvocationStatus.Success : BatchTaskLastInvocationStatus.Failed;
			Db.Execute("UPDATE Schedule SET TaskStatus = @p0, LastInvocationStatus = @p1 WHERE ScheduleKey = @p2", schedule.TaskStatus, schedule.LastInvocationStatus, schedule.ScheduleKey);
			Log(schedule, "Task " + schedule.Task.TaskName + " ended: " + schedule.LastInvocationStatus + (result.IsSuccess ? "" : " (" + result.Description + ")"));
		}
	}
}

namespace Welririx.Core.BatchProcessing
{
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	/// <summary>Stand-in for the batch manager's status screen: a task's status, last invocation and log lines.</summary>
	public class BatchManagerStatusApplet : ChildVisualApplet
	{
		private int taskKey;

		public Result InitView(int p_iTaskKey, int p_iServerKey, bool p_bModal)
		{
			taskKey = p_iTaskKey;
			return OpenModalWindow("~/stubs/BatchManagerStatus.aspx", 500, 300, "Batch Manager Status");
		}

		protected override Result InitialLoad()
		{
			DataTable t = Db.Query("SELECT t.TaskName, s.TaskStatus, s.LastInvocationStatus FROM Schedule s JOIN Task t ON t.TaskKey = s.TaskKey WHERE s.TaskKey = @p0", taskKey);
			if (t.Rows.Count > 0)
				SetControlValue("lblTaskStatus", Converter.CastToString(t.Rows[0][0]) + ": " + (BatchTaskStatus)Converter.CastToInt(t.Rows[0][1]) + ", last invocation " + (BatchTaskLastInvocationStatus)Converter.CastToInt(t.Rows[0][2]));
			Grid grid = FindControl<Grid>("grdLog");
			return grid == null ? Result.Success : grid.AddData(Db.Query("SELECT LogDateTime, Message FROM BatchLog WHERE TaskKey = @p0 ORDER BY BatchLogKey", taskKey));
		}
	}
}
