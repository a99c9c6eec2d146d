-- Billing tables, search views and reference rows of the bill-run screens; SQLite, dates as TEXT 'yyyy-MM-dd HH:mm:ss', key 1 is each table's "none" row (an exception with bill key 1 has no bill).
CREATE TABLE BillType (
	BillTypeKey INTEGER PRIMARY KEY AUTOINCREMENT,
	BillType TEXT NOT NULL DEFAULT '',
	BillingFamily INTEGER NOT NULL DEFAULT 0,
	IsInterimType INTEGER NOT NULL DEFAULT 0,
	Status TEXT NOT NULL DEFAULT 'ACTIVE'
);
CREATE TABLE BillRun (
	BillRunKey INTEGER PRIMARY KEY AUTOINCREMENT,
	RunType TEXT NOT NULL DEFAULT 'N',
	Description TEXT NOT NULL DEFAULT '',
	BillTypeKey INTEGER NOT NULL DEFAULT 1,
	AccountKey INTEGER NOT NULL DEFAULT 1,
	CycleCode TEXT NOT NULL DEFAULT '',
	RouteId TEXT NOT NULL DEFAULT '',
	AccountArea TEXT NOT NULL DEFAULT '',
	AccountClass TEXT NOT NULL DEFAULT '',
	BillingStatus TEXT NOT NULL DEFAULT '',
	IsPreselected INTEGER NOT NULL DEFAULT 0,
	BillDate TEXT,
	DueDate TEXT,
	BillingPeriodFromDate TEXT,
	BillingPeriodToDate TEXT,
	CommitNumber INTEGER NOT NULL DEFAULT 0,
	InitiatedBy INTEGER NOT NULL DEFAULT 1,
	InitiatedDateTime TEXT,
	RunAverageBPM REAL NOT NULL DEFAULT 0,
	IsCalculating INTEGER NOT NULL DEFAULT 0,
	IsCalculated INTEGER NOT NULL DEFAULT 0,
	IsRefreshBillMailToInfo INTEGER NOT NULL DEFAULT 0,
	IsPosting INTEGER NOT NULL DEFAULT 0,
	IsOutputting INTEGER NOT NULL DEFAULT 0,
	IsPosted INTEGER NOT NULL DEFAULT 0,
	IsOutputted INTEGER NOT NULL DEFAULT 0,
	IsReversed INTEGER NOT NULL DEFAULT 0,
	WasSecondStepPosted INTEGER NOT NULL DEFAULT 0,
	TotalNumberOfBills INTEGER NOT NULL DEFAULT 0,
	ScheduleKey INTEGER NOT NULL DEFAULT 1
);
CREATE TABLE Bill (
	BillKey INTEGER PRIMARY KEY AUTOINCREMENT,
	BillRunKey INTEGER NOT NULL,
	AccountKey INTEGER NOT NULL,
	BillNumber TEXT NOT NULL DEFAULT '',
	Principal REAL NOT NULL DEFAULT 0,
	IsPosted INTEGER NOT NULL DEFAULT 0,
	IsOutputted INTEGER NOT NULL DEFAULT 0,
	IsReversed INTEGER NOT NULL DEFAULT 0,
	IsDelinquent INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX ixBillRun ON Bill (BillRunKey);
CREATE INDEX ixBillAccount ON Bill (AccountKey);
CREATE TABLE BillRunException (
	ExceptionKey INTEGER PRIMARY KEY AUTOINCREMENT,
	BillRunKey INTEGER NOT NULL,
	AccountKey INTEGER NOT NULL,
	BillKey INTEGER NOT NULL DEFAULT 1,
	Message TEXT NOT NULL DEFAULT '',
	ExceptionType TEXT NOT NULL DEFAULT 'U',
	Adddttm TEXT
);
CREATE TABLE BillRunActivity (
	BillRunActivityKey INTEGER PRIMARY KEY AUTOINCREMENT,
	BillRunKey INTEGER NOT NULL,
	ActivityType INTEGER NOT NULL,
	StartDateTime TEXT,
	StopDateTime TEXT,
	AverageBPM REAL NOT NULL DEFAULT 0,
	RunBy INTEGER NOT NULL DEFAULT 1
);

CREATE VIEW vwBillRunSearch AS
SELECT r.BillRunKey AS "BillRun.BillRunKey",
	r.Description AS "BillRun.Description",
	e.Name AS "BillRun.InitiatedBy",
	r.InitiatedDateTime AS "BillRun.InitiatedDateTime",
	t.BillType AS "BillRun.BillType",
	(SELECT COUNT(*) FROM Bill b WHERE b.BillRunKey = r.BillRunKey AND b.IsReversed = 0) AS "BillRun.NumberOfBills",
	r.CycleCode AS "BillRun.BillingCycle.Code",
	r.RouteId AS "BillRun.Route.RouteId",
	r.RunType AS "BillRun.RunType"
FROM BillRun r
LEFT JOIN Employee e ON e.EmployeeID = r.InitiatedBy
LEFT JOIN BillType t ON t.BillTypeKey = r.BillTypeKey
WHERE r.BillRunKey > 1;

CREATE VIEW vwBillTypeSearch AS
SELECT BillTypeKey AS "BillType.BillTypeKey",
	BillType AS "BillType.BillType",
	CASE BillingFamily WHEN 1 THEN 'CDR' WHEN 2 THEN 'Utility' ELSE 'None' END AS "BillType.BillingFamily",
	IsInterimType AS "BillType.IsInterimType",
	Status AS "BillType.Status"
FROM BillType
WHERE BillTypeKey > 1;

INSERT INTO BillType (BillTypeKey, BillType, BillingFamily, IsInterimType, Status) VALUES
	(1, '', 0, 0, 'INACTIVE'),
	(2, 'Residential Utility', 2, 0, 'ACTIVE'),
	(3, 'Legacy Utility', 2, 0, 'INACTIVE'),
	(4, 'Interim Final', 2, 1, 'ACTIVE'),
	(5, 'Interim Move Out', 2, 1, 'ACTIVE'),
	(6, 'CDR Usage', 1, 0, 'ACTIVE');

INSERT INTO BillRun (BillRunKey, RunType, Description, ScheduleKey) VALUES (1, 'N', '', 1);

INSERT INTO Bill (BillKey, BillRunKey, AccountKey, BillNumber, Principal) VALUES (1, 1, 1, '', 0);
