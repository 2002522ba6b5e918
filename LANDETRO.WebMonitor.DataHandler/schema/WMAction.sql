-- Day file App_Data/WMActionyyyyMMdd.db: the engine's blocked and scanned requests of one day, as
-- DataLogger's BatchUpdate creates it. Read by the DataHandler (activity log, users' actions,
-- dashboard) and DBCore's import. timeinday is the time of day as the number HHmmss (93005 is 09:30:05); the flag columns
-- are non-zero when that engine acted.
create table access_event ( action INTEGER NOT NULL,url TEXT,domain TEXT,category TEXT,user TEXT,ip TEXT,description TEXT,descriptionshort TEXT,mimetype TEXT,realtype INTEGER NOT NULL,downloadControl INTEGER NOT NULL,kaspersky INTEGER NOT NULL,bitdefender INTEGER NOT NULL,norman INTEGER NOT NULL,webgrade INTEGER NOT NULL,antiphishing INTEGER NOT NULL,timeinday INTEGER NOT NULL);
