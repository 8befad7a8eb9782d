-- Schema of the sessions database (ServerSettings.DatabaseFolder). Embedded in the assembly and run
-- by SessionDatabase.Open on every start; every statement is idempotent.

-- Sessions: SessionStore and DialogStream.
CREATE TABLE IF NOT EXISTS Sessions (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    SessionID TEXT NOT NULL UNIQUE,
    OriginalTarget TEXT NOT NULL DEFAULT '',
    MagnetoID TEXT NOT NULL DEFAULT '',
    SentinelID TEXT NOT NULL DEFAULT '',
    HubSessionID INTEGER NOT NULL DEFAULT 0,
    HubSentinelID INTEGER NOT NULL DEFAULT 0,
    CollectorMode INTEGER NOT NULL DEFAULT 0,
    PersistenceMode INTEGER NOT NULL,
    DynamicDnsMode INTEGER NOT NULL DEFAULT 0,
    AdHocLoadCycles INTEGER NOT NULL DEFAULT 0,
    SampleCount INTEGER NOT NULL DEFAULT 0,
    StartTime INTEGER NOT NULL,
    EndTime INTEGER NOT NULL
);

-- Aggregated data points per session and host: MethodToken through SetReaderData.
CREATE TABLE IF NOT EXISTS AggregateSamples (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    SessionID INTEGER NOT NULL,
    HostID INTEGER NOT NULL,
    Timestamp INTEGER NOT NULL,
    LatencyAverage REAL NOT NULL,
    LatencyMinimum REAL NOT NULL,
    LatencyMaximum REAL NOT NULL,
    SentCount INTEGER NOT NULL,
    LostCount INTEGER NOT NULL,
    Jitter REAL NOT NULL,
    HasStartStop INTEGER NOT NULL,
    HasNonParticipating INTEGER NOT NULL
);

-- Squads, their sessions, summaries and summary entries: SquadStore.
CREATE TABLE IF NOT EXISTS Squads (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Guid TEXT NOT NULL UNIQUE,
    CreatedTimestamp INTEGER NOT NULL,
    Description TEXT NOT NULL DEFAULT '',
    IsCurrentlyRunning INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SquadSessions (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    SquadID INTEGER NOT NULL,
    SessionID TEXT NOT NULL,
    ConfigID TEXT,
    TraceInterval INTEGER NOT NULL DEFAULT 0,
    RunningState INTEGER NOT NULL DEFAULT 0,
    SentinelID TEXT,
    UNIQUE (SquadID, SessionID)
);

CREATE TABLE IF NOT EXISTS SquadSummaries (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    SquadID INTEGER NOT NULL,
    Guid TEXT NOT NULL,
    Description TEXT,
    IsAllTargets INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SquadSummaryEntries (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    SummaryID INTEGER NOT NULL,
    SquadID INTEGER NOT NULL,
    SessionID TEXT NOT NULL,
    HostID INTEGER NOT NULL
);

-- Alert store: the tables FormSet reads and writes, with the columns its statements name.
CREATE TABLE IF NOT EXISTS AlertConfigurations (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    ConditionID INTEGER NOT NULL,
    AlertActionIDs TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS AlertConditionConfigs (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    ConfigData TEXT NOT NULL,
    ConditionType TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS AlertActions (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    ConfigData TEXT NOT NULL,
    ActionType TEXT NOT NULL,
    StateTrigger INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS AlertConditionHostMask (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    AlertID INTEGER NOT NULL,
    IPMask TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS AlertConditionSessionHost (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    AlertID INTEGER NOT NULL,
    SessionID TEXT NOT NULL,
    HostID INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS AlertHistoryLog (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    AlertID INTEGER NOT NULL,
    AlertActionID INTEGER NOT NULL,
    AlertActionType TEXT NOT NULL,
    AlertConditionID INTEGER NOT NULL,
    SessionID TEXT NOT NULL,
    HostID INTEGER NOT NULL,
    Timestamp INTEGER NOT NULL,
    ConditionState INTEGER NOT NULL,
    ActionDesc TEXT NOT NULL
);

-- FormSet deletes rows of these two by ID; no given statement names their other columns.
CREATE TABLE IF NOT EXISTS PingDownsAndProviders (
    ID INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE IF NOT EXISTS AdapterScopes (
    ID INTEGER PRIMARY KEY AUTOINCREMENT
);
