-- TalvaRoRealtime: current data and its history, current health, IO and UI, the UI definitions, the
-- message queue, and the procedures CedarDBRealtime calls. Drops and creates everything, so it can
-- load again. A NULL site ID in a clear or purge means every site; a NULL list or filter means all.
-- Batch XML (no root; one element a row, attribute values XML-escaped):
--   csp_UpdateCurrentDataMultipleR4  <DP tag="101" it="15M" ts="2024-01-01 00:15:00" nv="1.5" mc="1" fl="" xv="..."/>
--   csp_UpdateCurrentHealthMultiple  <Health name="..." ash="0|1" [ok="0|1"] [value="..."] timeout="60" />
--   csp_UpdateCurrentIOMultipleR2    <IO id="IO1" hdr="0|1" ts="..." nv="1.5" xv="..."/>
--   csp_UpdateCurrentUIMultiple      <UI cls="Panel" id="P1" name="..." xv="..."/>
--   csp_UpdateUIMCPCDefMultiple      <MCPC id="M1" name="..." xv="..."/>
--   csp_UpdateUITagDefMultiple       <Tag tag="101" xv="..."/>
-- A message is new while its State is NULL; taking it sets its State (to '' when no new state is given).

DROP TABLE IF EXISTS CurrentData;
CREATE TABLE CurrentData (
    SiteID VARCHAR(10) NOT NULL,
    TagID INT NOT NULL,
    IntervalType VARCHAR(4) NOT NULL,
    TStamp DATETIME(3) NULL,
    NValue DECIMAL(19,7) NULL,
    MC INT NULL,
    Flags VARCHAR(20) NULL,
    XValue LONGTEXT NULL,
    NextUpdate DATETIME(3) NULL,
    PRIMARY KEY (SiteID, TagID, IntervalType)
);

DROP TABLE IF EXISTS HistoryData;
CREATE TABLE HistoryData (
    SiteID VARCHAR(10) NOT NULL,
    TagID INT NOT NULL,
    IntervalType VARCHAR(4) NOT NULL,
    TStamp DATETIME(3) NOT NULL,
    NValue DECIMAL(19,7) NULL,
    MC INT NULL,
    Flags VARCHAR(20) NULL,
    XValue LONGTEXT NULL,
    PRIMARY KEY (SiteID, TagID, IntervalType, TStamp)
);

DROP TABLE IF EXISTS CurrentHealth;
CREATE TABLE CurrentHealth (
    SiteID VARCHAR(10) NOT NULL,
    ItemName VARCHAR(100) NOT NULL,
    AffectsSiteHealth BOOLEAN NOT NULL DEFAULT 0,
    IsOk BOOLEAN NULL,
    ItemValue LONGTEXT NULL,
    Timeout INT NULL,
    ModDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    PRIMARY KEY (SiteID, ItemName)
);

-- One row an IO ID; IsHDR is set by its last update.
DROP TABLE IF EXISTS CurrentIO;
CREATE TABLE CurrentIO (
    RecordID CHAR(36) NOT NULL DEFAULT UUID(),
    SiteID VARCHAR(10) NOT NULL,
    IOID VARCHAR(50) NOT NULL,
    IsHDR BOOLEAN NOT NULL DEFAULT 0,
    TStamp DATETIME(3) NULL,
    NValue DECIMAL(19,7) NULL,
    XValue LONGTEXT NULL,
    PRIMARY KEY (SiteID, IOID)
);

DROP TABLE IF EXISTS CurrentUI;
CREATE TABLE CurrentUI (
    RecordID CHAR(36) NOT NULL DEFAULT UUID(),
    SiteID VARCHAR(10) NOT NULL,
    UIClass VARCHAR(50) NOT NULL,
    ItemID VARCHAR(40) NOT NULL,
    ItemName VARCHAR(100) NULL,
    XValue LONGTEXT NULL,
    ModDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    PRIMARY KEY (SiteID, UIClass, ItemID)
);

DROP TABLE IF EXISTS UIMCPCDef;
CREATE TABLE UIMCPCDef (
    SiteID VARCHAR(10) NOT NULL,
    ItemID VARCHAR(40) NOT NULL,
    ItemName VARCHAR(100) NULL,
    XValue LONGTEXT NULL,
    PRIMARY KEY (SiteID, ItemID)
);

DROP TABLE IF EXISTS UITagDef;
CREATE TABLE UITagDef (
    SiteID VARCHAR(10) NOT NULL,
    TagID INT NOT NULL,
    XValue LONGTEXT NULL,
    PRIMARY KEY (SiteID, TagID)
);

DROP TABLE IF EXISTS Messages;
CREATE TABLE Messages (
    RecordID CHAR(36) NOT NULL PRIMARY KEY,
    SiteID VARCHAR(10) NULL,
    MsgClass VARCHAR(50) NULL,
    MsgXValue LONGTEXT NULL,
    Source VARCHAR(50) NULL,
    Destination VARCHAR(50) NULL,
    State VARCHAR(255) NULL,
    ResponseXValue LONGTEXT NULL,
    ResponseValue LONGTEXT NULL,
    RecordSource VARCHAR(255) NULL,
    RecordCreationTime DATETIME(6) NOT NULL,
    DoNotProcessBefore DATETIME(3) NULL,
    KEY (SiteID, State, RecordCreationTime)
);

DROP FUNCTION IF EXISTS fn_XmlText;
DROP PROCEDURE IF EXISTS csp_UpdateCurrentDataR3;
DROP PROCEDURE IF EXISTS csp_UpdateCurrentDataMultipleR4;
DROP PROCEDURE IF EXISTS csp_GetCurrentData_Basic;
DROP PROCEDURE IF EXISTS csp_GetHistoryData_Basic;
DROP PROCEDURE IF EXISTS csp_ClearCurrentData;
DROP PROCEDURE IF EXISTS csp_ClearHistoryData;
DROP PROCEDURE IF EXISTS csp_DeleteOldHistoryDataR4;
DROP PROCEDURE IF EXISTS csp_UpdateCurrentHealthMultiple;
DROP PROCEDURE IF EXISTS csp_GetCurrentHealth_Basic;
DROP PROCEDURE IF EXISTS csp_APICommon_GetIsOkFromCurrentHealth;
DROP PROCEDURE IF EXISTS csp_UpdateCurrentIO2;
DROP PROCEDURE IF EXISTS csp_UpdateCurrentIOMultipleR2;
DROP PROCEDURE IF EXISTS csp_ClearCurrentIO;
DROP PROCEDURE IF EXISTS csp_GetCurrentIO2;
DROP PROCEDURE IF EXISTS csp_UpdateCurrentUI;
DROP PROCEDURE IF EXISTS csp_UpdateCurrentUIMultiple;
DROP PROCEDURE IF EXISTS csp_ClearCurrentUI;
DROP PROCEDURE IF EXISTS csp_GetCurrentUI;
DROP PROCEDURE IF EXISTS csp_ClearUIMCPCDef;
DROP PROCEDURE IF EXISTS csp_UpdateUIMCPCDefMultiple;
DROP PROCEDURE IF EXISTS csp_ClearUITagDef;
DROP PROCEDURE IF EXISTS csp_UpdateUITagDefMultiple;
DROP PROCEDURE IF EXISTS csp_InsertMessageR2;
DROP PROCEDURE IF EXISTS csp_InsertMessageNonDuplicate;
DROP PROCEDURE IF EXISTS csp_GetMessageR3;
DROP PROCEDURE IF EXISTS csp_GetNewMessagesAndSetStateR4;
DROP PROCEDURE IF EXISTS csp_UpdateMessage;
DROP PROCEDURE IF EXISTS csp_UpdateMessage2;
DROP PROCEDURE IF EXISTS csp_UpdateMessagesState;
DROP PROCEDURE IF EXISTS csp_DeleteMessage;
DROP PROCEDURE IF EXISTS csp_ClearMessages;
DROP PROCEDURE IF EXISTS csp_DeleteOldMessagesR3;
DROP PROCEDURE IF EXISTS csp_GetClock;
DROP PROCEDURE IF EXISTS csp_GetUserName;
DROP PROCEDURE IF EXISTS csp_GetDBInfo;
DROP PROCEDURE IF EXISTS csp_SyncSiteData_ResyncMaster;

DELIMITER $$

-- An attribute's text as ExtractValue gives it, with the XML escapes undone; NULL for ''.
CREATE FUNCTION fn_XmlText(s LONGTEXT) RETURNS LONGTEXT DETERMINISTIC
BEGIN
    RETURN NULLIF(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(s, '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&'), '');
END$$

-- Current data and history

CREATE PROCEDURE csp_UpdateCurrentDataR3(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4), IN tstamp DATETIME(3),
    IN nValue DECIMAL(19,7), IN mc INT, IN flags VARCHAR(20), IN xValue LONGTEXT, IN nextUpdate DATETIME(3), IN writeToHistory BOOLEAN)
BEGIN
    INSERT INTO CurrentData (SiteID, TagID, IntervalType, TStamp, NValue, MC, Flags, XValue, NextUpdate)
    VALUES (siteID, tagID, intervalType, tstamp, nValue, mc, flags, xValue, nextUpdate)
    ON DUPLICATE KEY UPDATE TStamp = VALUES(TStamp), NValue = VALUES(NValue), MC = VALUES(MC), Flags = VALUES(Flags),
        XValue = VALUES(XValue), NextUpdate = VALUES(NextUpdate);
    IF writeToHistory THEN
        INSERT INTO HistoryData (SiteID, TagID, IntervalType, TStamp, NValue, MC, Flags, XValue)
        VALUES (siteID, tagID, intervalType, tstamp, nValue, mc, flags, xValue)
        ON DUPLICATE KEY UPDATE NValue = VALUES(NValue), MC = VALUES(MC), Flags = VALUES(Flags), XValue = VALUES(XValue);
    END IF;
END$$

CREATE PROCEDURE csp_UpdateCurrentDataMultipleR4(IN siteID VARCHAR(10), IN xNewData LONGTEXT, IN nextUpdate DATETIME(3))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE nodeCount INT DEFAULT ExtractValue(IFNULL(xNewData, ''), 'count(/DP)');
    WHILE i <= nodeCount DO
        INSERT INTO CurrentData (SiteID, TagID, IntervalType, TStamp, NValue, MC, Flags, XValue, NextUpdate)
        VALUES (siteID, ExtractValue(xNewData, '/DP[$i]/@tag'), ExtractValue(xNewData, '/DP[$i]/@it'),
                fn_XmlText(ExtractValue(xNewData, '/DP[$i]/@ts')), fn_XmlText(ExtractValue(xNewData, '/DP[$i]/@nv')),
                fn_XmlText(ExtractValue(xNewData, '/DP[$i]/@mc')), fn_XmlText(ExtractValue(xNewData, '/DP[$i]/@fl')),
                fn_XmlText(ExtractValue(xNewData, '/DP[$i]/@xv')), nextUpdate)
        ON DUPLICATE KEY UPDATE TStamp = VALUES(TStamp), NValue = VALUES(NValue), MC = VALUES(MC), Flags = VALUES(Flags),
            XValue = VALUES(XValue), NextUpdate = VALUES(NextUpdate);
        SET i = i + 1;
    END WHILE;
END$$

CREATE PROCEDURE csp_GetCurrentData_Basic(IN siteID VARCHAR(10))
BEGIN
    SELECT c.TagID, c.IntervalType, c.TStamp, c.NValue, c.MC, c.XValue FROM CurrentData c
    WHERE c.SiteID = siteID ORDER BY c.TagID, c.IntervalType;
END$$

CREATE PROCEDURE csp_GetHistoryData_Basic(IN siteID VARCHAR(10), IN tagIDs LONGTEXT, IN intervalType VARCHAR(4),
    IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    SELECT h.TagID, h.IntervalType, h.TStamp, h.NValue, h.MC, h.XValue FROM HistoryData h
    WHERE h.SiteID = siteID
      AND (tagIDs IS NULL OR FIND_IN_SET(h.TagID, REPLACE(tagIDs, ' ', '')) > 0)
      AND (intervalType IS NULL OR h.IntervalType = intervalType)
      AND (firstDate IS NULL OR h.TStamp >= firstDate)
      AND (lastDate IS NULL OR h.TStamp <= lastDate)
    ORDER BY h.TagID, h.IntervalType, h.TStamp;
END$$

CREATE PROCEDURE csp_ClearCurrentData(IN siteID VARCHAR(10))
BEGIN
    DELETE FROM CurrentData WHERE siteID IS NULL OR CurrentData.SiteID = siteID;
END$$

CREATE PROCEDURE csp_ClearHistoryData(IN siteID VARCHAR(10))
BEGIN
    DELETE FROM HistoryData WHERE siteID IS NULL OR HistoryData.SiteID = siteID;
END$$

-- Rows deleted and the deadlocks met; a deadlocked delete is tried again, up to three times.
CREATE PROCEDURE csp_DeleteOldHistoryDataR4(IN siteID VARCHAR(10), IN earliestDateToKeep DATETIME(3))
BEGIN
    DECLARE deleted BIGINT DEFAULT 0;
    DECLARE deadlocks INT DEFAULT 0;
    DECLARE done BOOLEAN DEFAULT FALSE;
    WHILE NOT done AND deadlocks < 3 DO
        BEGIN
            DECLARE EXIT HANDLER FOR 1213 SET deadlocks = deadlocks + 1;
            DELETE FROM HistoryData WHERE (siteID IS NULL OR HistoryData.SiteID = siteID) AND HistoryData.TStamp < earliestDateToKeep;
            SET deleted = ROW_COUNT(), done = TRUE;
        END;
    END WHILE;
    SELECT CAST(deleted AS DECIMAL(19,0)) AS RecordsDeleted, deadlocks AS DeadlockCount;
END$$

-- Current health

CREATE PROCEDURE csp_UpdateCurrentHealthMultiple(IN siteID VARCHAR(10), IN xData LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE nodeCount INT DEFAULT ExtractValue(IFNULL(xData, ''), 'count(/Health)');
    WHILE i <= nodeCount DO
        INSERT INTO CurrentHealth (SiteID, ItemName, AffectsSiteHealth, IsOk, ItemValue, Timeout)
        VALUES (siteID, fn_XmlText(ExtractValue(xData, '/Health[$i]/@name')), ExtractValue(xData, '/Health[$i]/@ash') = '1',
                fn_XmlText(ExtractValue(xData, '/Health[$i]/@ok')), fn_XmlText(ExtractValue(xData, '/Health[$i]/@value')),
                fn_XmlText(ExtractValue(xData, '/Health[$i]/@timeout')))
        ON DUPLICATE KEY UPDATE AffectsSiteHealth = VALUES(AffectsSiteHealth), IsOk = VALUES(IsOk), ItemValue = VALUES(ItemValue),
            Timeout = VALUES(Timeout), ModDate = NOW(3);
        SET i = i + 1;
    END WHILE;
END$$

-- An item whose timeout (seconds, when above 0) has passed since its last update reads as not OK.
CREATE PROCEDURE csp_GetCurrentHealth_Basic(IN siteID VARCHAR(10), OUT clock DATETIME(3))
BEGIN
    SET clock = NOW(3);
    SELECT h.ItemName, IF(h.Timeout > 0 AND h.ModDate < clock - INTERVAL h.Timeout SECOND, FALSE, h.IsOk) AS IsOk, h.ItemValue
    FROM CurrentHealth h WHERE h.SiteID = siteID ORDER BY h.ItemName;
END$$

CREATE PROCEDURE csp_APICommon_GetIsOkFromCurrentHealth(IN siteId VARCHAR(10), IN healthType VARCHAR(50), OUT isOk BOOLEAN)
BEGIN
    SET isOk = (SELECT h.IsOk FROM CurrentHealth h WHERE h.SiteID = siteId AND h.ItemName = healthType);
END$$

-- Current IO

CREATE PROCEDURE csp_UpdateCurrentIO2(IN siteID VARCHAR(10), IN ioID VARCHAR(50), IN tstamp DATETIME(3), IN nValue DECIMAL(19,7),
    IN xValue LONGTEXT, IN isHDR BOOLEAN)
BEGIN
    INSERT INTO CurrentIO (RecordID, SiteID, IOID, IsHDR, TStamp, NValue, XValue)
    VALUES (UUID(), siteID, ioID, isHDR, tstamp, nValue, xValue)
    ON DUPLICATE KEY UPDATE IsHDR = VALUES(IsHDR), TStamp = VALUES(TStamp), NValue = VALUES(NValue), XValue = VALUES(XValue);
END$$

CREATE PROCEDURE csp_UpdateCurrentIOMultipleR2(IN siteID VARCHAR(10), IN xNewIO LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE nodeCount INT DEFAULT ExtractValue(IFNULL(xNewIO, ''), 'count(/IO)');
    WHILE i <= nodeCount DO
        INSERT INTO CurrentIO (RecordID, SiteID, IOID, IsHDR, TStamp, NValue, XValue)
        VALUES (UUID(), siteID, fn_XmlText(ExtractValue(xNewIO, '/IO[$i]/@id')), ExtractValue(xNewIO, '/IO[$i]/@hdr') = '1',
                fn_XmlText(ExtractValue(xNewIO, '/IO[$i]/@ts')), fn_XmlText(ExtractValue(xNewIO, '/IO[$i]/@nv')),
                fn_XmlText(ExtractValue(xNewIO, '/IO[$i]/@xv')))
        ON DUPLICATE KEY UPDATE IsHDR = VALUES(IsHDR), TStamp = VALUES(TStamp), NValue = VALUES(NValue), XValue = VALUES(XValue);
        SET i = i + 1;
    END WHILE;
END$$

CREATE PROCEDURE csp_ClearCurrentIO(IN siteID VARCHAR(10))
BEGIN
    DELETE FROM CurrentIO WHERE siteID IS NULL OR CurrentIO.SiteID = siteID;
END$$

-- The record ID column is always there, NULL unless returnRecordIDs.
CREATE PROCEDURE csp_GetCurrentIO2(IN siteID VARCHAR(10), IN earliestTStamp DATETIME(3), IN ioIDs LONGTEXT,
    IN returnRecordIDs BOOLEAN, IN includeHDRChannels BOOLEAN)
BEGIN
    SELECT IF(returnRecordIDs, c.RecordID, NULL) AS RecordID, c.SiteID, c.IOID, c.TStamp, c.NValue, c.XValue FROM CurrentIO c
    WHERE c.SiteID = siteID
      AND (earliestTStamp IS NULL OR c.TStamp >= earliestTStamp)
      AND (ioIDs IS NULL OR FIND_IN_SET(c.IOID, REPLACE(ioIDs, ' ', '')) > 0)
      AND (includeHDRChannels OR NOT c.IsHDR)
    ORDER BY c.IOID, c.IsHDR;
END$$

-- Current UI and the UI definitions

CREATE PROCEDURE csp_UpdateCurrentUI(IN siteID VARCHAR(10), IN uiClass VARCHAR(50), IN itemID VARCHAR(40), IN itemName VARCHAR(100),
    IN xValue LONGTEXT)
BEGIN
    INSERT INTO CurrentUI (RecordID, SiteID, UIClass, ItemID, ItemName, XValue)
    VALUES (UUID(), siteID, uiClass, itemID, itemName, xValue)
    ON DUPLICATE KEY UPDATE ItemName = VALUES(ItemName), XValue = VALUES(XValue), ModDate = CURRENT_TIMESTAMP;
END$$

CREATE PROCEDURE csp_UpdateCurrentUIMultiple(IN siteID VARCHAR(10), IN xNewData LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE nodeCount INT DEFAULT ExtractValue(IFNULL(xNewData, ''), 'count(/UI)');
    WHILE i <= nodeCount DO
        CALL csp_UpdateCurrentUI(siteID, fn_XmlText(ExtractValue(xNewData, '/UI[$i]/@cls')), fn_XmlText(ExtractValue(xNewData, '/UI[$i]/@id')),
            fn_XmlText(ExtractValue(xNewData, '/UI[$i]/@name')), fn_XmlText(ExtractValue(xNewData, '/UI[$i]/@xv')));
        SET i = i + 1;
    END WHILE;
END$$

CREATE PROCEDURE csp_ClearCurrentUI(IN siteID VARCHAR(10))
BEGIN
    DELETE FROM CurrentUI WHERE siteID IS NULL OR CurrentUI.SiteID = siteID;
END$$

-- A NULL class reads every class.
CREATE PROCEDURE csp_GetCurrentUI(IN siteID VARCHAR(10), IN uiClass VARCHAR(50), IN itemIDs LONGTEXT)
BEGIN
    SELECT u.SiteID, u.UIClass, u.ItemID, u.ItemName, u.XValue, u.ModDate, u.RecordID FROM CurrentUI u
    WHERE u.SiteID = siteID
      AND (uiClass IS NULL OR u.UIClass = uiClass)
      AND (itemIDs IS NULL OR FIND_IN_SET(u.ItemID, REPLACE(itemIDs, ' ', '')) > 0)
    ORDER BY u.UIClass, u.ItemID;
END$$

CREATE PROCEDURE csp_ClearUIMCPCDef(IN siteID VARCHAR(10))
BEGIN
    DELETE FROM UIMCPCDef WHERE siteID IS NULL OR UIMCPCDef.SiteID = siteID;
END$$

CREATE PROCEDURE csp_UpdateUIMCPCDefMultiple(IN siteID VARCHAR(10), IN xNewUIMCPCDef LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE nodeCount INT DEFAULT ExtractValue(IFNULL(xNewUIMCPCDef, ''), 'count(/MCPC)');
    WHILE i <= nodeCount DO
        INSERT INTO UIMCPCDef (SiteID, ItemID, ItemName, XValue)
        VALUES (siteID, fn_XmlText(ExtractValue(xNewUIMCPCDef, '/MCPC[$i]/@id')), fn_XmlText(ExtractValue(xNewUIMCPCDef, '/MCPC[$i]/@name')),
                fn_XmlText(ExtractValue(xNewUIMCPCDef, '/MCPC[$i]/@xv')))
        ON DUPLICATE KEY UPDATE ItemName = VALUES(ItemName), XValue = VALUES(XValue);
        SET i = i + 1;
    END WHILE;
END$$

CREATE PROCEDURE csp_ClearUITagDef(IN siteID VARCHAR(10))
BEGIN
    DELETE FROM UITagDef WHERE siteID IS NULL OR UITagDef.SiteID = siteID;
END$$

CREATE PROCEDURE csp_UpdateUITagDefMultiple(IN siteID VARCHAR(10), IN xNewUITagDef LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE nodeCount INT DEFAULT ExtractValue(IFNULL(xNewUITagDef, ''), 'count(/Tag)');
    WHILE i <= nodeCount DO
        INSERT INTO UITagDef (SiteID, TagID, XValue)
        VALUES (siteID, ExtractValue(xNewUITagDef, '/Tag[$i]/@tag'), fn_XmlText(ExtractValue(xNewUITagDef, '/Tag[$i]/@xv')))
        ON DUPLICATE KEY UPDATE XValue = VALUES(XValue);
        SET i = i + 1;
    END WHILE;
END$$

-- The message queue

CREATE PROCEDURE csp_InsertMessageR2(IN siteID VARCHAR(10), IN msgClass VARCHAR(50), IN msgXValue LONGTEXT, IN source VARCHAR(50),
    IN destination VARCHAR(50), IN state VARCHAR(255), IN recordSource VARCHAR(255), IN doNotProcessBefore DATETIME(3))
BEGIN
    DECLARE newID CHAR(36) DEFAULT UUID();
    INSERT INTO Messages (RecordID, SiteID, MsgClass, MsgXValue, Source, Destination, State, RecordSource, RecordCreationTime, DoNotProcessBefore)
    VALUES (newID, siteID, msgClass, msgXValue, source, destination, state, recordSource, NOW(6), doNotProcessBefore);
    SELECT newID AS RecordID;
END$$

-- The ID of a new message of the same site, class and body when there is one; otherwise of the one inserted.
CREATE PROCEDURE csp_InsertMessageNonDuplicate(IN siteID VARCHAR(10), IN msgClass VARCHAR(50), IN msgXValue LONGTEXT, IN state VARCHAR(255),
    IN recordSource VARCHAR(255))
BEGIN
    DECLARE existingID CHAR(36) DEFAULT (SELECT m.RecordID FROM Messages m WHERE m.SiteID <=> siteID AND m.MsgClass <=> msgClass
        AND m.MsgXValue <=> msgXValue AND m.State IS NULL ORDER BY m.RecordCreationTime LIMIT 1);
    IF existingID IS NULL THEN
        SET existingID = UUID();
        INSERT INTO Messages (RecordID, SiteID, MsgClass, MsgXValue, State, RecordSource, RecordCreationTime)
        VALUES (existingID, siteID, msgClass, msgXValue, state, recordSource, NOW(6));
    END IF;
    SELECT existingID AS RecordID;
END$$

CREATE PROCEDURE csp_GetMessageR3(IN recordID CHAR(36))
BEGIN
    SELECT m.RecordID, m.SiteID, m.MsgClass, m.MsgXValue, m.Source, m.Destination, m.State, m.ResponseXValue, m.ResponseValue,
           m.RecordSource, m.RecordCreationTime
    FROM Messages m WHERE m.RecordID = recordID;
END$$

-- Takes the oldest new messages that may be processed now (at most topCount; NULL for all), sets their
-- state and returns them.
CREATE PROCEDURE csp_GetNewMessagesAndSetStateR4(IN siteID VARCHAR(10), IN msgClass VARCHAR(50), IN newState VARCHAR(255),
    IN source VARCHAR(50), IN destination VARCHAR(50), IN topCount INT)
BEGIN
    DECLARE maxRows BIGINT UNSIGNED DEFAULT IFNULL(topCount, 18446744073709551615);
    DROP TEMPORARY TABLE IF EXISTS tmpTakenMessages;
    CREATE TEMPORARY TABLE tmpTakenMessages (RecordID CHAR(36) NOT NULL PRIMARY KEY);
    START TRANSACTION;
    INSERT INTO tmpTakenMessages (RecordID)
    SELECT m.RecordID FROM Messages m
    WHERE m.SiteID = siteID AND m.State IS NULL
      AND (msgClass IS NULL OR m.MsgClass = msgClass)
      AND (source IS NULL OR m.Source = source)
      AND (destination IS NULL OR m.Destination = destination)
      AND (m.DoNotProcessBefore IS NULL OR m.DoNotProcessBefore <= NOW())
    ORDER BY m.RecordCreationTime LIMIT maxRows FOR UPDATE;
    UPDATE Messages m JOIN tmpTakenMessages t ON t.RecordID = m.RecordID SET m.State = IFNULL(newState, '');
    COMMIT;
    SELECT m.RecordID, m.SiteID, m.MsgClass, m.MsgXValue, m.Source, m.Destination, m.State, m.ResponseXValue, m.ResponseValue,
           m.RecordSource, m.RecordCreationTime
    FROM Messages m JOIN tmpTakenMessages t ON t.RecordID = m.RecordID ORDER BY m.RecordCreationTime;
    DROP TEMPORARY TABLE tmpTakenMessages;
END$$

CREATE PROCEDURE csp_UpdateMessage(IN recordID CHAR(36), IN state VARCHAR(255), IN xResponse LONGTEXT, IN updateState BOOLEAN,
    IN updateResponse BOOLEAN)
BEGIN
    UPDATE Messages m SET m.State = IF(updateState, state, m.State), m.ResponseXValue = IF(updateResponse, xResponse, m.ResponseXValue)
    WHERE m.RecordID = recordID;
END$$

CREATE PROCEDURE csp_UpdateMessage2(IN recordID CHAR(36), IN state VARCHAR(255), IN response LONGTEXT, IN updateState BOOLEAN,
    IN updateResponse BOOLEAN)
BEGIN
    UPDATE Messages m SET m.State = IF(updateState, state, m.State), m.ResponseValue = IF(updateResponse, response, m.ResponseValue)
    WHERE m.RecordID = recordID;
END$$

CREATE PROCEDURE csp_UpdateMessagesState(IN recordIDs LONGTEXT, IN state VARCHAR(255))
BEGIN
    UPDATE Messages m SET m.State = state WHERE FIND_IN_SET(m.RecordID, REPLACE(recordIDs, ' ', '')) > 0;
END$$

CREATE PROCEDURE csp_DeleteMessage(IN recordID CHAR(36))
BEGIN
    DELETE FROM Messages WHERE Messages.RecordID = recordID;
END$$

CREATE PROCEDURE csp_ClearMessages(IN siteID VARCHAR(10))
BEGIN
    DELETE FROM Messages WHERE siteID IS NULL OR Messages.SiteID = siteID;
END$$

-- Messages created before earliestDateToKeep; new ones (State NULL) only when deleteRecordsWithNullState.
CREATE PROCEDURE csp_DeleteOldMessagesR3(IN siteID VARCHAR(10), IN msgClass VARCHAR(50), IN earliestDateToKeep DATETIME(3),
    IN deleteRecordsWithNullState BOOLEAN)
BEGIN
    DELETE FROM Messages
    WHERE (siteID IS NULL OR Messages.SiteID = siteID) AND (msgClass IS NULL OR Messages.MsgClass = msgClass)
      AND Messages.RecordCreationTime < earliestDateToKeep AND (deleteRecordsWithNullState OR Messages.State IS NOT NULL);
    SELECT CAST(ROW_COUNT() AS DECIMAL(19,0)) AS RecordsDeleted;
END$$

-- Clock, user, DB info, resync

CREATE PROCEDURE csp_GetClock()
BEGIN
    SELECT NOW(3) AS Clock;
END$$

CREATE PROCEDURE csp_GetUserName()
BEGIN
    SELECT SUBSTRING_INDEX(USER(), '@', 1) AS UserName;
END$$

CREATE PROCEDURE csp_GetDBInfo()
BEGIN
    SELECT DATABASE() AS DatabaseName, VERSION() AS ServerVersion;
END$$

-- A stand-in: the site-data sync that a resync asks of the master cannot run here, so this only
-- reports the parts asked for: ResultValue adds 1 data points, 2 short-term data points, 4 QA daily,
-- 8 QA tests, 16 user config (-1 for a range that ends before it starts); ResultDesc names them;
-- the latest date a resync may reach is the range's end, but not after now.
CREATE PROCEDURE csp_SyncSiteData_ResyncMaster(IN siteID VARCHAR(10), IN start DATETIME(3), IN `end` DATETIME(3), IN processDataPoints INT,
    IN processDataPointsST INT, IN processQADaily INT, IN processQATests INT, IN processUserConfig INT)
BEGIN
    IF start > `end` THEN
        SELECT -1 AS ResultValue, 'Start is after end' AS ResultDesc, CAST(NULL AS DATETIME(3)) AS LatestDateWhereSyncAllowed;
    ELSE
        SELECT processDataPoints + 2 * processDataPointsST + 4 * processQADaily + 8 * processQATests + 16 * processUserConfig AS ResultValue,
               CONCAT('Resync of site ', siteID, ': ', IFNULL(NULLIF(CONCAT_WS(',', IF(processDataPoints, 'DataPoints', NULL),
                   IF(processDataPointsST, 'DataPointsST', NULL), IF(processQADaily, 'QADaily', NULL), IF(processQATests, 'QATests', NULL),
                   IF(processUserConfig, 'UserConfig', NULL)), ''), 'nothing')) AS ResultDesc,
               LEAST(IFNULL(`end`, NOW()), NOW()) AS LatestDateWhereSyncAllowed;
    END IF;
END$$

DELIMITER ;
