-- Day file App_Data/WMHistoryyyyyMMdd.db, written by the proxy engine during the day and read by
-- the DataHandler (URL/user/category history and details, dashboard) and DBCore's import.
-- A try fills one with: sqlite3 WMHistory20260101.db < WMHistory.sql, then INSERTs.
-- rowid is SQLite's own row id: access.userROWID and access.siteROWID point at it.
-- dailyusage: 288 little-endian UInt32 values, the hits of each five-minute slot of the day.
-- dailybandwidth: 576 little-endian UInt32 values, two per slot; the first of each pair is read.
-- surftime is in minutes; access.timeslot counts five-minute slots, lifetime their number.
CREATE TABLE sites (
    name TEXT,
    hits INTEGER,
    bytesin INTEGER,
    bytesout INTEGER,
    surftime INTEGER,
    siteinfo TEXT,
    nonreferral INTEGER,
    payloadtypes TEXT,
    dailyusage BLOB,
    dailybandwidth BLOB
);

CREATE TABLE users (
    name TEXT,
    hits INTEGER,
    bytesin INTEGER,
    bytesout INTEGER,
    surftime INTEGER,
    dailyusage BLOB,
    dailybandwidth BLOB
);

CREATE TABLE access (
    userROWID INTEGER,
    siteROWID INTEGER,
    servicetypein INTEGER,
    servicetypeout INTEGER,
    payloadtypein INTEGER,
    payloadtypeout INTEGER,
    count INTEGER,
    bytesin INTEGER,
    bytesout INTEGER,
    timeslot INTEGER,
    lifetime INTEGER
);
