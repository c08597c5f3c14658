-- AS-8X tables that the QuataVik service reads and writes, for the SQL Server stand-in (SQLite).
-- Column types are the T-SQL ones: the stand-in sends them to the client as SQL Server would.
-- Text columns compare as in T-SQL: blind to case and to trailing spaces (collation TSQL).

CREATE TABLE PARAMS (
    fPARID char(20) COLLATE TSQL PRIMARY KEY,
    fVALUE varchar(250) COLLATE TSQL NOT NULL DEFAULT ''
);

CREATE TABLE USERPARAMS (
    fSUID smallint NOT NULL,
    fPARID char(20) COLLATE TSQL NOT NULL,
    fVALUE varchar(250) COLLATE TSQL NOT NULL DEFAULT '',
    PRIMARY KEY (fSUID, fPARID)
);

CREATE TABLE FOLDERS (
    fFOLDERID char(20) COLLATE TSQL NOT NULL,
    fNAME char(8) COLLATE TSQL NOT NULL DEFAULT '',
    fKEY char(50) COLLATE TSQL NOT NULL,
    fISN int NOT NULL DEFAULT 0,
    fSTATUS tinyint NOT NULL DEFAULT 0,
    fCOM varchar(150) COLLATE TSQL NOT NULL DEFAULT '',
    fSPEC varchar(4000) COLLATE TSQL NOT NULL DEFAULT '',
    fECOM varchar(150) COLLATE TSQL NOT NULL DEFAULT '',
    fDCDATE datetime,
    fDCBRANCH char(3) COLLATE TSQL NOT NULL DEFAULT '',
    fDCDEPART char(3) COLLATE TSQL NOT NULL DEFAULT '',
    PRIMARY KEY (fFOLDERID, fKEY)
);
