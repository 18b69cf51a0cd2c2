-- TalvaRoDataShortTerm: short-term data points, IO audit groups and IO audit data, and the
-- procedures CedarDBDataShortTerm calls. Drops and creates everything, so it can load again.
-- A NULL first or last date leaves that end of a range open.
-- History: an update with a history description first keeps the row's old value and MC in its
-- XValue as <History Desc="..."><NValue/><MC/></History> (once per description); the history
-- procedure reads them back from there.
-- Batch XML (no root): csp_UpdateDataPointSTMultiple takes
--   <DP tag="101" it="15M" ts="2024-01-01 00:15:00" nv="1.5" mc="1" xv="..." del="1"/>
-- (nv, mc, xv optional; without xv a point keeps its XValue; del="1" deletes the point);
-- csp_InsertIOAuditDataMultipleSTR2 takes
--   <IO id="IO1" nv="1.5" xv="..."/>
-- The IO ID list of csp_GetIOAuditDataST is comma separated; NULL selects every IO.

DROP TABLE IF EXISTS DataPointsST;
CREATE TABLE DataPointsST (
    SiteID VARCHAR(10) NOT NULL,
    TagID INT NOT NULL,
    IntervalType VARCHAR(4) NOT NULL,
    TStamp DATETIME(3) NOT NULL,
    NValue DECIMAL(19,7) NULL,
    MC INT NULL,
    XValue LONGTEXT NULL,
    IsLocked BOOLEAN NOT NULL DEFAULT 0,
    ModifiedDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    PRIMARY KEY (SiteID, TagID, IntervalType, TStamp)
);

DROP TABLE IF EXISTS IOAuditGroupST;
CREATE TABLE IOAuditGroupST (
    AuditGroupGUID CHAR(36) NOT NULL PRIMARY KEY,
    SiteID VARCHAR(10) NOT NULL,
    FirstTStamp DATETIME(3) NULL,
    XValue LONGTEXT NULL
);

DROP TABLE IF EXISTS IOAuditDataST;
CREATE TABLE IOAuditDataST (
    AuditGroupGUID CHAR(36) NOT NULL,
    SiteID VARCHAR(10) NOT NULL,
    TStamp DATETIME(3) NULL,
    IOID VARCHAR(50) NOT NULL,
    NValue DECIMAL(19,7) NULL,
    XValue LONGTEXT NULL,
    KEY (SiteID, AuditGroupGUID, TStamp)
);

DROP FUNCTION IF EXISTS fn_AddHistoryST;
DROP FUNCTION IF EXISTS fn_XmlText;
DROP PROCEDURE IF EXISTS csp_GetDataPointsST_Basic;
DROP PROCEDURE IF EXISTS csp_GetDataPointsST_BasicVMC;
DROP PROCEDURE IF EXISTS csp_GetDataPointsST_BasicVMCX;
DROP PROCEDURE IF EXISTS csp_GetDataPointsST_History;
DROP PROCEDURE IF EXISTS csp_InsertDataPointST_VMCX;
DROP PROCEDURE IF EXISTS csp_UpdateDataPointST_VMCXa;
DROP PROCEDURE IF EXISTS csp_UpdateDataPointsST_VMCXa;
DROP PROCEDURE IF EXISTS csp_UpdateDataPointSTMultiple;
DROP PROCEDURE IF EXISTS csp_UpdateDataPointST_X;
DROP PROCEDURE IF EXISTS csp_UpdateDataPointsST_LockStatus;
DROP PROCEDURE IF EXISTS csp_DeleteDataPointsSTRangeR2;
DROP PROCEDURE IF EXISTS csp_GetDaysWithModifiedDataST;
DROP PROCEDURE IF EXISTS csp_GetDataPointsSTCountByTag;
DROP PROCEDURE IF EXISTS csp_InsertNewIOAuditGroupST;
DROP PROCEDURE IF EXISTS csp_GetIOAuditGroupsST;
DROP PROCEDURE IF EXISTS csp_InsertIOAuditDataST;
DROP PROCEDURE IF EXISTS csp_InsertIOAuditDataMultipleSTR2;
DROP PROCEDURE IF EXISTS csp_GetIOAuditDataST;
DROP PROCEDURE IF EXISTS csp_DeleteIOAuditDataSTR2;
DROP PROCEDURE IF EXISTS csp_DeleteIOAuditDataSTRangeR2;
DROP PROCEDURE IF EXISTS csp_GetUserName;
DROP PROCEDURE IF EXISTS csp_GetDBInfo;

DELIMITER $$

-- The XValue with the old value and MC kept under historyDesc, unless that history is there already.
CREATE FUNCTION fn_AddHistoryST(xValue LONGTEXT, historyDesc VARCHAR(30), nValue DECIMAL(19,7), mc INT)
RETURNS LONGTEXT DETERMINISTIC
BEGIN
    IF historyDesc IS NULL OR ExtractValue(IFNULL(xValue, ''), 'count(/History[@Desc=$historyDesc])') > 0 THEN
        RETURN xValue;
    END IF;
    RETURN CONCAT(IFNULL(xValue, ''), '<History Desc="', historyDesc, '"><NValue>', IFNULL(nValue, ''),
                  '</NValue><MC>', IFNULL(mc, ''), '</MC></History>');
END$$

-- ExtractValue gives text as it stands in the XML; this undoes the five entity references.
CREATE FUNCTION fn_XmlText(x LONGTEXT) RETURNS LONGTEXT DETERMINISTIC
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(x, '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&')$$

CREATE PROCEDURE csp_GetDataPointsST_Basic(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    SELECT d.TStamp, d.NValue, d.MC, IFNULL(d.XValue, '') AS XValue, d.IsLocked FROM DataPointsST d
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND d.TStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31')
    ORDER BY d.TStamp;
END$$

CREATE PROCEDURE csp_GetDataPointsST_BasicVMC(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    SELECT d.TStamp, d.NValue, d.MC FROM DataPointsST d
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND d.TStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31')
    ORDER BY d.TStamp;
END$$

CREATE PROCEDURE csp_GetDataPointsST_BasicVMCX(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    SELECT d.TStamp, d.NValue, d.MC, IFNULL(d.XValue, '') AS XValue FROM DataPointsST d
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND d.TStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31')
    ORDER BY d.TStamp;
END$$

-- Every point of the range, with the value and MC kept under historyDesc (NULL where there is none).
CREATE PROCEDURE csp_GetDataPointsST_History(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN historyDesc VARCHAR(30))
BEGIN
    SELECT d.TStamp,
           CAST(NULLIF(ExtractValue(IFNULL(d.XValue, ''), '/History[@Desc=$historyDesc][1]/NValue'), '') AS DECIMAL(19,7)) AS NValue,
           CAST(NULLIF(ExtractValue(IFNULL(d.XValue, ''), '/History[@Desc=$historyDesc][1]/MC'), '') AS INT) AS MC
    FROM DataPointsST d
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND d.TStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31')
    ORDER BY d.TStamp;
END$$

-- Inserts the point, or on an existing one sets value and MC and appends the XValue.
CREATE PROCEDURE csp_InsertDataPointST_VMCX(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN startDate DATETIME(3), IN nValue DECIMAL(19,7), IN mc INT, IN xValueToAppend LONGTEXT)
BEGIN
    INSERT INTO DataPointsST (SiteID, TagID, IntervalType, TStamp, NValue, MC, XValue)
    VALUES (siteID, tagID, intervalType, startDate, nValue, mc, xValueToAppend)
    ON DUPLICATE KEY UPDATE XValue = NULLIF(CONCAT(IFNULL(XValue, ''), IFNULL(xValueToAppend, '')), ''),
        NValue = nValue, MC = mc;
END$$

-- Updates one point (inserting it when missing); the flags say which of value and MC to write. A
-- locked point is left as it is.
CREATE PROCEDURE csp_UpdateDataPointST_VMCXa(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN startDate DATETIME(3), IN nValue DECIMAL(19,7), IN mc INT, IN updateNValue BOOLEAN, IN updateMC BOOLEAN,
    IN xValueToAppend LONGTEXT, IN historyDesc VARCHAR(30))
BEGIN
    INSERT INTO DataPointsST (SiteID, TagID, IntervalType, TStamp, NValue, MC, XValue)
    VALUES (siteID, tagID, intervalType, startDate, IF(updateNValue, nValue, NULL), IF(updateMC, mc, NULL), xValueToAppend)
    ON DUPLICATE KEY UPDATE
        XValue = IF(IsLocked, XValue, NULLIF(CONCAT(IFNULL(fn_AddHistoryST(XValue, historyDesc, DataPointsST.NValue, DataPointsST.MC), ''),
                                                    IFNULL(xValueToAppend, '')), '')),
        NValue = IF(updateNValue AND NOT IsLocked, nValue, DataPointsST.NValue), MC = IF(updateMC AND NOT IsLocked, mc, DataPointsST.MC);
END$$

-- Updates the range's existing points that are not locked and returns how many points there were.
CREATE PROCEDURE csp_UpdateDataPointsST_VMCXa(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN nValue DECIMAL(19,7), IN mc INT, IN updateNValue BOOLEAN,
    IN updateMC BOOLEAN, IN historyDesc VARCHAR(30))
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM DataPointsST d
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType AND d.TStamp BETWEEN firstDate AND lastDate;
    UPDATE DataPointsST d
    SET d.XValue = fn_AddHistoryST(d.XValue, historyDesc, d.NValue, d.MC),
        d.NValue = IF(updateNValue, nValue, d.NValue), d.MC = IF(updateMC, mc, d.MC)
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType AND d.TStamp BETWEEN firstDate AND lastDate
      AND NOT d.IsLocked;
    SELECT n AS UpdatedCount;
END$$

-- Writes each <DP/> node: locked points are left alone and counted as locked.
CREATE PROCEDURE csp_UpdateDataPointSTMultiple(IN siteID VARCHAR(10), IN xNewData LONGTEXT, OUT nodeCount INT,
    OUT updatedCount INT, OUT insertedCount INT, OUT deletedCount INT, OUT lockedCount INT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE vTag INT;
    DECLARE vIT VARCHAR(4);
    DECLARE vTS DATETIME(3);
    DECLARE vLocked BOOLEAN;
    SET nodeCount = ExtractValue(IFNULL(xNewData, ''), 'count(/DP)');
    SET updatedCount = 0, insertedCount = 0, deletedCount = 0, lockedCount = 0;
    WHILE i <= nodeCount DO
        SET vTag = ExtractValue(xNewData, '/DP[$i]/@tag'), vIT = fn_XmlText(ExtractValue(xNewData, '/DP[$i]/@it')),
            vTS = ExtractValue(xNewData, '/DP[$i]/@ts'), vLocked = NULL;
        SELECT d.IsLocked INTO vLocked FROM DataPointsST d
        WHERE d.SiteID = siteID AND d.TagID = vTag AND d.IntervalType = vIT AND d.TStamp = vTS;
        IF vLocked THEN
            SET lockedCount = lockedCount + 1;
        ELSEIF ExtractValue(xNewData, '/DP[$i]/@del') = '1' THEN
            DELETE FROM DataPointsST WHERE DataPointsST.SiteID = siteID AND TagID = vTag AND IntervalType = vIT AND TStamp = vTS;
            SET deletedCount = deletedCount + ROW_COUNT();
        ELSE
            IF vLocked IS NULL THEN SET insertedCount = insertedCount + 1; ELSE SET updatedCount = updatedCount + 1; END IF;
            INSERT INTO DataPointsST (SiteID, TagID, IntervalType, TStamp, NValue, MC, XValue)
            VALUES (siteID, vTag, vIT, vTS, NULLIF(ExtractValue(xNewData, '/DP[$i]/@nv'), ''),
                    NULLIF(ExtractValue(xNewData, '/DP[$i]/@mc'), ''), NULLIF(fn_XmlText(ExtractValue(xNewData, '/DP[$i]/@xv')), ''))
            ON DUPLICATE KEY UPDATE NValue = VALUES(NValue), MC = VALUES(MC), XValue = IFNULL(VALUES(XValue), XValue);
        END IF;
        SET i = i + 1;
    END WHILE;
END$$

CREATE PROCEDURE csp_UpdateDataPointST_X(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN startDate DATETIME(3), IN xValue LONGTEXT)
BEGIN
    UPDATE DataPointsST d SET d.XValue = xValue
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType AND d.TStamp = startDate;
END$$

CREATE PROCEDURE csp_UpdateDataPointsST_LockStatus(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
    IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN isLocked BOOLEAN)
BEGIN
    UPDATE DataPointsST d SET d.IsLocked = isLocked
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType AND d.TStamp BETWEEN firstDate AND lastDate;
END$$

CREATE PROCEDURE csp_DeleteDataPointsSTRangeR2(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    DELETE FROM DataPointsST
    WHERE DataPointsST.SiteID = siteID AND TStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31');
    SELECT ROW_COUNT() AS DeletedCount;
END$$

-- The days holding points written at or after earliestDateToLookFor.
CREATE PROCEDURE csp_GetDaysWithModifiedDataST(IN siteID VARCHAR(10), IN earliestDateToLookFor DATETIME(3))
BEGIN
    SELECT COUNT(*) AS ModifiedCount, CAST(DATE(d.TStamp) AS DATETIME(3)) AS TStampDay FROM DataPointsST d
    WHERE d.SiteID = siteID AND d.ModifiedDate >= IFNULL(earliestDateToLookFor, '1000-01-01')
    GROUP BY DATE(d.TStamp) ORDER BY DATE(d.TStamp);
END$$

CREATE PROCEDURE csp_GetDataPointsSTCountByTag(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    SELECT d.SiteID, d.TagID, d.IntervalType, COUNT(*) AS RecordCount FROM DataPointsST d
    WHERE d.SiteID = siteID AND d.TStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31')
    GROUP BY d.SiteID, d.TagID, d.IntervalType ORDER BY d.TagID, d.IntervalType;
END$$

CREATE PROCEDURE csp_InsertNewIOAuditGroupST(IN siteID VARCHAR(10), IN tstamp DATETIME(3), IN xValue LONGTEXT)
BEGIN
    DECLARE g CHAR(36) DEFAULT UUID();
    INSERT INTO IOAuditGroupST (AuditGroupGUID, SiteID, FirstTStamp, XValue) VALUES (g, siteID, tstamp, xValue);
    SELECT g AS AuditGroupGUID;
END$$

-- The site's groups, or only auditGroupID's; LastTStamp is the time of the group's latest data.
CREATE PROCEDURE csp_GetIOAuditGroupsST(IN siteID VARCHAR(10), IN auditGroupID CHAR(36))
BEGIN
    SELECT g.SiteID, g.AuditGroupGUID, g.FirstTStamp,
           IFNULL((SELECT MAX(a.TStamp) FROM IOAuditDataST a WHERE a.AuditGroupGUID = g.AuditGroupGUID), g.FirstTStamp) AS LastTStamp,
           g.XValue
    FROM IOAuditGroupST g
    WHERE g.SiteID = siteID AND (auditGroupID IS NULL OR g.AuditGroupGUID = auditGroupID)
    ORDER BY g.FirstTStamp;
END$$

CREATE PROCEDURE csp_InsertIOAuditDataST(IN auditGroupID CHAR(36), IN siteID VARCHAR(10), IN ioID VARCHAR(50),
    IN tstamp DATETIME(3), IN nValue DECIMAL(19,7), IN xValue LONGTEXT)
BEGIN
    INSERT INTO IOAuditDataST (AuditGroupGUID, SiteID, TStamp, IOID, NValue, XValue)
    VALUES (auditGroupID, siteID, tstamp, ioID, nValue, xValue);
END$$

CREATE PROCEDURE csp_InsertIOAuditDataMultipleSTR2(IN auditGroupID CHAR(36), IN siteID VARCHAR(10), IN xIOData LONGTEXT,
    IN tstamp DATETIME(3))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(IFNULL(xIOData, ''), 'count(/IO)');
    WHILE i <= n DO
        INSERT INTO IOAuditDataST (AuditGroupGUID, SiteID, TStamp, IOID, NValue, XValue)
        VALUES (auditGroupID, siteID, tstamp, fn_XmlText(ExtractValue(xIOData, '/IO[$i]/@id')),
                NULLIF(ExtractValue(xIOData, '/IO[$i]/@nv'), ''), NULLIF(fn_XmlText(ExtractValue(xIOData, '/IO[$i]/@xv')), ''));
        SET i = i + 1;
    END WHILE;
END$$

CREATE PROCEDURE csp_GetIOAuditDataST(IN auditGroupID CHAR(36), IN siteID VARCHAR(10), IN ioIDs LONGTEXT,
    IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    SELECT a.AuditGroupGUID, a.SiteID, a.TStamp, a.IOID, a.NValue, a.XValue FROM IOAuditDataST a
    WHERE a.SiteID = siteID AND (auditGroupID IS NULL OR a.AuditGroupGUID = auditGroupID)
      AND (ioIDs IS NULL OR FIND_IN_SET(a.IOID, REPLACE(ioIDs, ' ', '')) > 0)
      AND a.TStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31')
    ORDER BY a.TStamp, a.IOID;
END$$

-- Deletes the group's data and the group; returns the number of data rows.
CREATE PROCEDURE csp_DeleteIOAuditDataSTR2(IN auditGroupID CHAR(36), IN siteID VARCHAR(10))
BEGIN
    DECLARE n INT;
    DELETE FROM IOAuditDataST WHERE AuditGroupGUID = auditGroupID AND IOAuditDataST.SiteID = siteID;
    SET n = ROW_COUNT();
    DELETE FROM IOAuditGroupST WHERE AuditGroupGUID = auditGroupID AND IOAuditGroupST.SiteID = siteID;
    SELECT n AS DeletedCount;
END$$

-- Deletes the range's data, and the groups begun in the range; returns the number of data rows.
CREATE PROCEDURE csp_DeleteIOAuditDataSTRangeR2(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    DECLARE n INT;
    DELETE FROM IOAuditDataST
    WHERE IOAuditDataST.SiteID = siteID AND TStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31');
    SET n = ROW_COUNT();
    DELETE FROM IOAuditGroupST
    WHERE IOAuditGroupST.SiteID = siteID AND FirstTStamp BETWEEN IFNULL(firstDate, '1000-01-01') AND IFNULL(lastDate, '9999-12-31');
    SELECT n AS DeletedCount;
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
