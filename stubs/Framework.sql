-- Stand-in for the maker's and other modules' tables (employees, accounts and their charges, meter-reading routes, cycles, account classes, the batch server's servers, tasks, time schedules, schedules and log), with reference rows; SQLite, dates as TEXT 'yyyy-MM-dd HH:mm:ss', key 1 is each table's "none" row.
CREATE TABLE Employee (
	EmployeeID INTEGER PRIMARY KEY,
	Name TEXT NOT NULL DEFAULT ''
);
CREATE TABLE Cycle (
	Code TEXT PRIMARY KEY,
	Description TEXT NOT NULL DEFAULT ''
);
CREATE TABLE AccountClass (
	Code TEXT PRIMARY KEY,
	Description TEXT NOT NULL DEFAULT ''
);
CREATE TABLE Route (
	RouteKey INTEGER PRIMARY KEY,
	RouteId TEXT NOT NULL DEFAULT '',
	Description TEXT NOT NULL DEFAULT '',
	ReadingCycle TEXT NOT NULL DEFAULT ''
);
CREATE TABLE Account (
	AccountKey INTEGER PRIMARY KEY,
	AccountNumber TEXT NOT NULL DEFAULT '',
	Name TEXT NOT NULL DEFAULT '',
	CycleCode TEXT NOT NULL DEFAULT '',
	RouteKey INTEGER NOT NULL DEFAULT 1,
	AccountArea TEXT NOT NULL DEFAULT '',
	AccountClass TEXT NOT NULL DEFAULT '',
	BillingStatus TEXT NOT NULL DEFAULT '',
	IsPreselected INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE Charge (
	ChargeKey INTEGER PRIMARY KEY,
	AccountKey INTEGER NOT NULL,
	Description TEXT NOT NULL DEFAULT '',
	Amount REAL NOT NULL DEFAULT 0,
	ChargeDate TEXT,
	BillKey INTEGER NULL
);
CREATE TABLE Server (
	ServerKey INTEGER PRIMARY KEY,
	Name TEXT NOT NULL DEFAULT '',
	IsDefault INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE Task (
	TaskKey INTEGER PRIMARY KEY,
	TaskName TEXT NOT NULL DEFAULT '',
	TaskType TEXT NOT NULL DEFAULT '',
	Moniker TEXT NOT NULL DEFAULT '',
	Condition TEXT NOT NULL DEFAULT ''
);
CREATE TABLE TimeSchedule (
	TimeScheduleKey INTEGER PRIMARY KEY,
	StartingDate TEXT,
	NextScheduleDate TEXT,
	ScheduleType INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE Schedule (
	ScheduleKey INTEGER PRIMARY KEY,
	TaskKey INTEGER NOT NULL DEFAULT 1,
	TimeScheduleKey INTEGER NOT NULL DEFAULT 1,
	ServerKey INTEGER NOT NULL DEFAULT 1,
	ScheduleStatus INTEGER NOT NULL DEFAULT 0,
	TaskStatus INTEGER NOT NULL DEFAULT 0,
	LastInvocationStatus INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE BatchLog (
	BatchLogKey INTEGER PRIMARY KEY,
	ScheduleKey INTEGER NOT NULL,
	TaskKey INTEGER NOT NULL,
	LogDateTime TEXT,
	Message TEXT NOT NULL DEFAULT ''
);

CREATE VIEW vwRouteSearch AS
SELECT RouteKey AS "Route.RouteKey", RouteId AS "Route.RouteId", Description AS "Route.Description", ReadingCycle AS "Route.ReadingCycle"
FROM Route WHERE RouteKey > 1;

CREATE VIEW vwAccountClassSearch AS
SELECT Code AS "AccountClass.Code", Description AS "AccountClass.Description"
FROM AccountClass;

INSERT INTO Employee (EmployeeID, Name) VALUES (1, ''), (2, 'Pat Operator');

INSERT INTO Cycle (Code, Description) VALUES ('C1', 'Cycle 1 (early month)'), ('C2', 'Cycle 2 (mid month)');

INSERT INTO AccountClass (Code, Description) VALUES ('RES', 'Residential'), ('COM', 'Commercial'), ('IND', 'Industrial');

INSERT INTO Route (RouteKey, RouteId, Description, ReadingCycle) VALUES
	(1, '', '', ''),
	(2, 'R100', 'North side', 'C1'),
	(3, 'R110', 'East side', 'C1'),
	(4, 'R200', 'South side', 'C2');

INSERT INTO Account (AccountKey, AccountNumber, Name, CycleCode, RouteKey, AccountArea, AccountClass, BillingStatus, IsPreselected) VALUES
	(1, '', '', '', 1, '', '', '', 0),
	(2, '1000-01', 'Alice Brown', 'C1', 2, 'NORTH', 'RES', 'ACTIVE', 1),
	(3, '1000-02', 'Bob Smith', 'C1', 2, 'NORTH', 'RES', 'ACTIVE', 0),
	(4, '1100-01', 'Corner Cafe', 'C1', 3, 'EAST', 'COM', 'ACTIVE', 0),
	(5, '2000-01', 'Dana Lee', 'C2', 4, 'SOUTH', 'RES', 'ACTIVE', 1),
	(6, '2000-02', 'Evans Mill', 'C2', 4, 'SOUTH', 'IND', 'ACTIVE', 0),
	(7, '2000-03', 'Fern Gallery', 'C2', 4, 'SOUTH', 'COM', 'ACTIVE', 0);

INSERT INTO Charge (AccountKey, Description, Amount, ChargeDate, BillKey) VALUES
	(2, 'Water usage', 45.50, '2026-07-01 00:00:00', NULL),
	(2, 'Sewer', 12.25, '2026-07-01 00:00:00', NULL),
	(3, 'Water usage', 38.00, '2026-07-01 00:00:00', NULL),
	(5, 'Water usage', 52.75, '2026-07-15 00:00:00', NULL),
	(5, 'Service fee', 10.00, '2026-07-15 00:00:00', NULL),
	(6, 'Water usage', 120.40, '2026-07-15 00:00:00', NULL);

INSERT INTO Server (ServerKey, Name, IsDefault) VALUES (1, '', 0), (2, 'BATCH01', 1);

INSERT INTO Task (TaskKey, TaskName, TaskType, Moniker, Condition) VALUES (1, '', '', '', '');

INSERT INTO TimeSchedule (TimeScheduleKey, StartingDate, NextScheduleDate, ScheduleType) VALUES (1, NULL, NULL, 0);

INSERT INTO Schedule (ScheduleKey, TaskKey, TimeScheduleKey, ServerKey, ScheduleStatus, TaskStatus, LastInvocationStatus) VALUES (1, 1, 1, 1, 0, 3, 0);
