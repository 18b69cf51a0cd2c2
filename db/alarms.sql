-- TalvaRoAlarms: the alarms table and the procedures CedarDBAlarms calls (MariaDB).
-- XAckData holds, as XML text, each acknowledgement (<Ack><By/><Date/><Comment/></Ack>) and each
-- e-mail sent (<Emailed><Date/><To/></Emailed>). A NULL InactiveDate means the alarm is active.
-- Columns are qualified (a.SiteID) wherever a procedure parameter has the same name.

DROP VIEW IF EXISTS AlarmRecords;
DROP TABLE IF EXISTS Alarms;
CREATE TABLE Alarms (
    RecordGUID CHAR(36) NOT NULL PRIMARY KEY,
    SiteID VARCHAR(10) NOT NULL,
    Category VARCHAR(20) NULL,
    Severity INT NULL,
    AlarmMsg LONGTEXT NULL,
    ActiveDate DATETIME(3) NULL,
    InactiveDate DATETIME(3) NULL,
    XAckData LONGTEXT NULL,
    XValue LONGTEXT NULL,
    AlarmGroup VARCHAR(20) NULL,
    AlarmSource VARCHAR(255) NULL,
    CreatedBy VARCHAR(128) NULL,
    DasMsg VARCHAR(255) NULL,
    KEY IX_Alarms_Site_Active (SiteID, ActiveDate)
);

-- The 11 columns every alarm reader reads, in the order it reads them.
CREATE VIEW AlarmRecords AS
    SELECT RecordGUID, SiteID, Category, Severity, AlarmMsg, ActiveDate, InactiveDate,
           XAckData, XValue, AlarmGroup, AlarmSource
    FROM Alarms;

DROP FUNCTION IF EXISTS fn_XmlText;
DROP FUNCTION IF EXISTS fn_XmlDate;
DROP PROCEDURE IF EXISTS csp_GetAlarms2;
DROP PROCEDURE IF EXISTS csp_GetEarliestActiveAlarm;
DROP PROCEDURE IF EXISTS csp_GetAlarm1Guid;
DROP PROCEDURE IF EXISTS csp_GetUnackedAlarmCount;
DROP PROCEDURE IF EXISTS csp_InsertAlarm;
DROP PROCEDURE IF EXISTS csp_AckAlarm;
DROP PROCEDURE IF EXISTS csp_InactivateAllAlarms;
DROP PROCEDURE IF EXISTS csp_InactivateAlarm;
DROP PROCEDURE IF EXISTS csp_MarkAlarmAsEmailed;
DROP PROCEDURE IF EXISTS csp_DeleteAlarmsRange;
DROP PROCEDURE IF EXISTS csp_GetUserName;
DROP PROCEDURE IF EXISTS csp_GetDBInfo;

DELIMITER $$

-- Text made safe to stand inside an XML element.
CREATE FUNCTION fn_XmlText(strText LONGTEXT) RETURNS LONGTEXT DETERMINISTIC
    RETURN REPLACE(REPLACE(REPLACE(COALESCE(strText, ''), '&', '&amp;'), '<', '&lt;'), '>', '&gt;')$$

-- The given time, or now when NULL, as XML date-time text.
CREATE FUNCTION fn_XmlDate(dtmDate DATETIME(3)) RETURNS VARCHAR(19) NOT DETERMINISTIC
    RETURN DATE_FORMAT(COALESCE(dtmDate, NOW()), '%Y-%m-%dT%H:%i:%s')$$

-- Alarms of the site that were active at some time between firstDate and lastDate (NULL: open),
-- in the categories of the comma list alarmCategories (NULL: all) and the severities included.
-- OrderBy 0 (AEAlarmSort_ActiveDate) sorts by ActiveDate, newest first when useDescendingOrder.
CREATE PROCEDURE csp_GetAlarms2(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3),
    IN alarmCategories LONGTEXT, IN includeSeriousSeverity BOOLEAN, IN includeWarningSeverity BOOLEAN,
    IN includeInfoSeverity BOOLEAN, IN includeLogOnlySeverity BOOLEAN, IN useDescendingOrder BOOLEAN,
    IN OrderBy INT)
BEGIN
    SELECT v.* FROM AlarmRecords v
    WHERE v.SiteID = siteID
      AND (lastDate IS NULL OR v.ActiveDate <= lastDate)
      AND (firstDate IS NULL OR v.InactiveDate IS NULL OR v.InactiveDate >= firstDate)
      AND (alarmCategories IS NULL OR FIND_IN_SET(v.Category, REGEXP_REPLACE(alarmCategories, ' *, *', ',')) > 0)
      AND ((includeSeriousSeverity AND v.Severity = 1) OR (includeWarningSeverity AND v.Severity = 2)
        OR (includeInfoSeverity AND v.Severity = 3) OR (includeLogOnlySeverity AND v.Severity = 4))
    ORDER BY CASE WHEN useDescendingOrder THEN v.ActiveDate END DESC, v.ActiveDate, v.RecordGUID;
END$$

CREATE PROCEDURE csp_GetEarliestActiveAlarm(IN siteID VARCHAR(10))
BEGIN
    SELECT v.* FROM AlarmRecords v
    WHERE v.SiteID = siteID AND v.InactiveDate IS NULL
    ORDER BY v.ActiveDate, v.RecordGUID
    LIMIT 1;
END$$

CREATE PROCEDURE csp_GetAlarm1Guid(IN recordID CHAR(36))
BEGIN
    SELECT v.* FROM AlarmRecords v WHERE v.RecordGUID = recordID;
END$$

-- Whether the site has serious or warning alarms (as included) in the range not yet acknowledged.
CREATE PROCEDURE csp_GetUnackedAlarmCount(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3),
    IN includeSeriousSeverity BOOLEAN, IN includeWarningSeverity BOOLEAN)
BEGIN
    SELECT COUNT(*) > 0 AS UnackedAlarmsExist FROM Alarms a
    WHERE a.SiteID = siteID
      AND (lastDate IS NULL OR a.ActiveDate <= lastDate)
      AND (firstDate IS NULL OR a.InactiveDate IS NULL OR a.InactiveDate >= firstDate)
      AND ((includeSeriousSeverity AND a.Severity = 1) OR (includeWarningSeverity AND a.Severity = 2))
      AND (a.XAckData IS NULL OR ExtractValue(a.XAckData, 'count(/Ack)') = 0);
END$$

-- Returns the new RecordGUID in column 0.
CREATE PROCEDURE csp_InsertAlarm(IN siteID VARCHAR(10), IN category VARCHAR(20), IN severity INT,
    IN alarmMsg LONGTEXT, IN activeDate DATETIME(3), IN inactiveDate DATETIME(3), IN xValue LONGTEXT,
    IN alarmGroup VARCHAR(20), IN alarmSource VARCHAR(255), IN createdBy VARCHAR(128))
BEGIN
    DECLARE strNewGuid CHAR(36) DEFAULT UUID();
    INSERT INTO Alarms (RecordGUID, SiteID, Category, Severity, AlarmMsg, ActiveDate, InactiveDate,
        XValue, AlarmGroup, AlarmSource, CreatedBy)
    VALUES (strNewGuid, siteID, category, severity, alarmMsg, activeDate, inactiveDate,
        xValue, alarmGroup, alarmSource, COALESCE(createdBy, SUBSTRING_INDEX(USER(), '@', 1)));
    SELECT strNewGuid AS RecordGUID;
END$$

CREATE PROCEDURE csp_AckAlarm(IN recordID CHAR(36), IN ackBy VARCHAR(128), IN ackDate DATETIME(3),
    IN optionalUserComment VARCHAR(2000))
BEGIN
    UPDATE Alarms a
    SET a.XAckData = CONCAT(COALESCE(a.XAckData, ''), '<Ack><By>', fn_XmlText(ackBy), '</By><Date>',
        fn_XmlDate(ackDate), '</Date><Comment>', fn_XmlText(optionalUserComment), '</Comment></Ack>')
    WHERE a.RecordGUID = recordID;
END$$

CREATE PROCEDURE csp_InactivateAllAlarms(IN siteID VARCHAR(10), IN dasMsg VARCHAR(255))
BEGIN
    UPDATE Alarms a SET a.InactiveDate = NOW(), a.DasMsg = dasMsg
    WHERE a.SiteID = siteID AND a.InactiveDate IS NULL;
END$$

CREATE PROCEDURE csp_InactivateAlarm(IN recordID CHAR(36), IN inactiveDate DATETIME(3), IN dasMsg VARCHAR(255))
BEGIN
    UPDATE Alarms a SET a.InactiveDate = COALESCE(inactiveDate, NOW()), a.DasMsg = dasMsg
    WHERE a.RecordGUID = recordID AND a.InactiveDate IS NULL;
END$$

-- toList comes XML-escaped.
CREATE PROCEDURE csp_MarkAlarmAsEmailed(IN recordID CHAR(36), IN ackDate DATETIME(3), IN toList LONGTEXT)
BEGIN
    UPDATE Alarms a
    SET a.XAckData = CONCAT(COALESCE(a.XAckData, ''), '<Emailed><Date>', fn_XmlDate(ackDate),
        '</Date><To>', COALESCE(toList, ''), '</To></Emailed>')
    WHERE a.RecordGUID = recordID;
END$$

-- Deletes the site's alarms that became active between firstDate and lastDate (NULL: open) and
-- returns the count in column 0.
CREATE PROCEDURE csp_DeleteAlarmsRange(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    DELETE a FROM Alarms a
    WHERE a.SiteID = siteID
      AND (firstDate IS NULL OR a.ActiveDate >= firstDate)
      AND (lastDate IS NULL OR a.ActiveDate <= lastDate);
    SELECT ROW_COUNT() AS DeletedCount;
END$$

CREATE PROCEDURE csp_GetUserName()
BEGIN
    SELECT SUBSTRING_INDEX(USER(), '@', 1) AS UserName;
END$$

CREATE PROCEDURE csp_GetDBInfo()
BEGIN
    SELECT DATABASE() AS DatabaseName, VERSION() AS ServerVersion;
END$$

DELIMITER ;
