-- TalvaRoConfig: the configuration tables and the procedures CedarDBConfig calls. Each XValue holds an
-- XML fragment whose top-level elements include the record's ID node (DeviceID, ReportID, ItemName, ...).
-- Procedures name their columns with a table alias: a parameter hides a column of the same name.

DROP TABLE IF EXISTS ConfigData;
DROP TABLE IF EXISTS UserConfigData;
CREATE TABLE ConfigData (
    RecordID    CHAR(36)    NOT NULL PRIMARY KEY,
    SiteID      VARCHAR(10) NOT NULL,
    ConfigClass VARCHAR(50) NOT NULL,
    XValue      LONGTEXT    NULL,
    ModDate     DATETIME(3) NULL,
    MustPropagateToOtherDas BOOLEAN NOT NULL DEFAULT 0,
    KEY IX_ConfigData_Site (SiteID, ConfigClass)
);
CREATE TABLE UserConfigData LIKE ConfigData;

DROP FUNCTION IF EXISTS fn_XmlText;
DROP PROCEDURE IF EXISTS cspx_PutEntry;
DROP PROCEDURE IF EXISTS cspx_PutEntries;
DROP PROCEDURE IF EXISTS cspx_GetLookup;
DROP PROCEDURE IF EXISTS csp_GetReasonsAndActions;
DROP PROCEDURE IF EXISTS csp_GetEventCustomTexts;
DROP PROCEDURE IF EXISTS csp_GetConfigLookup;
DROP PROCEDURE IF EXISTS csp_GetUserConfigLookup3;
DROP PROCEDURE IF EXISTS csp_UpdateConfigEntry;
DROP PROCEDURE IF EXISTS csp_UpdateUserConfigEntryR2;
DROP PROCEDURE IF EXISTS csp_UpdateConfigEntryMultiple;
DROP PROCEDURE IF EXISTS csp_UpdateUserConfigEntryMultiple;
DROP PROCEDURE IF EXISTS csp_DeleteConfigEntry;
DROP PROCEDURE IF EXISTS csp_DeleteUserConfigEntry;
DROP PROCEDURE IF EXISTS csp_DeleteConfigDataAll;
DROP PROCEDURE IF EXISTS csp_DeleteUserConfigDataAllR2;
DROP PROCEDURE IF EXISTS csp_DeleteUserConfigLookupR3;
DROP PROCEDURE IF EXISTS csp_GetUserName;
DROP PROCEDURE IF EXISTS csp_GetDBInfo;
DROP PROCEDURE IF EXISTS csp_DatabaseBackupUtility_VerifyConfigDB;

DELIMITER $$

-- ExtractValue gives text as it stands in the XML; this undoes the five entity references.
CREATE FUNCTION fn_XmlText(x LONGTEXT) RETURNS LONGTEXT DETERMINISTIC
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(x, '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&')$$

-- Inserts a record into tbl, under a new GUID when id is empty, or updates the row with that GUID
-- when the overwrite flag is set; id comes back as the record's GUID. The propagation flag (for other
-- data acquisition systems) is kept with the record.
CREATE PROCEDURE cspx_PutEntry(IN tbl VARCHAR(20), INOUT id CHAR(36), IN siteID VARCHAR(10), IN configClass VARCHAR(50), IN xValue LONGTEXT, IN overwriteExistingValue BOOLEAN, IN mustPropagate BOOLEAN)
BEGIN
    IF id IS NULL OR id = '' OR id = '00000000-0000-0000-0000-000000000000' THEN
        SET id = UUID();
    END IF;
    SET @id = id, @siteID = siteID, @configClass = configClass, @xValue = xValue, @overwrite = overwriteExistingValue, @mp = mustPropagate;
    SET @sql = CONCAT('INSERT INTO ', tbl, ' (RecordID, SiteID, ConfigClass, XValue, ModDate, MustPropagateToOtherDas) VALUES (?, ?, ?, ?, NOW(), ?) ',
        'ON DUPLICATE KEY UPDATE SiteID = IF(@overwrite, VALUES(SiteID), SiteID), ConfigClass = IF(@overwrite, VALUES(ConfigClass), ConfigClass), ',
        'XValue = IF(@overwrite, VALUES(XValue), XValue), ModDate = IF(@overwrite, NOW(), ModDate), ',
        'MustPropagateToOtherDas = IF(@overwrite, VALUES(MustPropagateToOtherDas), MustPropagateToOtherDas)');
    PREPARE stmt FROM @sql;
    EXECUTE stmt USING @id, @siteID, @configClass, @xValue, @mp;
    DEALLOCATE PREPARE stmt;
END$$

-- The batch save: one <ConfigX rid="GUID" cc="class" mp="0|1" xvalue="escaped XValue" /> element per record.
CREATE PROCEDURE cspx_PutEntries(IN tbl VARCHAR(20), IN siteID VARCHAR(10), IN xNewData LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(xNewData, 'count(/ConfigX)');
    DECLARE id CHAR(36);
    WHILE i <= n DO
        SET id = ExtractValue(xNewData, '/ConfigX[$i]/@rid');
        CALL cspx_PutEntry(tbl, id, siteID, fn_XmlText(ExtractValue(xNewData, '/ConfigX[$i]/@cc')),
            fn_XmlText(ExtractValue(xNewData, '/ConfigX[$i]/@xvalue')), TRUE, ExtractValue(xNewData, '/ConfigX[$i]/@mp') = '1');
        SET i = i + 1;
    END WHILE;
END$$

-- The lookup items of one class (all of them for an empty item name), oldest first; the user table
-- adds the modification date.
CREATE PROCEDURE cspx_GetLookup(IN tbl VARCHAR(20), IN siteID VARCHAR(10), IN configClass VARCHAR(50), IN itemName VARCHAR(200))
BEGIN
    SET @siteID = siteID, @configClass = configClass, @itemName = IFNULL(itemName, '');
    SET @sql = CONCAT('SELECT RecordID, fn_XmlText(ExtractValue(XValue, ''/ItemName[1]'')) AS ItemName, ',
        'fn_XmlText(ExtractValue(XValue, ''/ItemValue[1]'')) AS ItemValue, fn_XmlText(ExtractValue(XValue, ''/ItemDescription[1]'')) AS ItemDescription',
        IF(tbl = 'UserConfigData', ', ModDate', ''), ' FROM ', tbl, ' WHERE SiteID = ? AND ConfigClass = ? ',
        'AND (? = '''' OR fn_XmlText(ExtractValue(XValue, ''/ItemName[1]'')) = ?) ORDER BY ModDate, RecordID');
    PREPARE stmt FROM @sql;
    EXECUTE stmt USING @siteID, @configClass, @itemName, @itemName;
    DEALLOCATE PREPARE stmt;
END$$

-- Reasons and actions are the C5REASON and C5ACTION records, event custom texts the C5EVENTCUSTOMTEXT ones.
CREATE PROCEDURE csp_GetReasonsAndActions(IN siteID VARCHAR(10))
    SELECT c.RecordID, c.SiteID, c.ConfigClass, c.XValue FROM ConfigData c
    WHERE c.SiteID = siteID AND c.ConfigClass IN ('C5REASON', 'C5ACTION') ORDER BY c.ModDate, c.RecordID$$

CREATE PROCEDURE csp_GetEventCustomTexts(IN siteID VARCHAR(10))
    SELECT c.RecordID, c.SiteID, c.ConfigClass, c.XValue FROM ConfigData c
    WHERE c.SiteID = siteID AND c.ConfigClass = 'C5EVENTCUSTOMTEXT' ORDER BY c.ModDate, c.RecordID$$

CREATE PROCEDURE csp_GetConfigLookup(IN siteID VARCHAR(10), IN configClass VARCHAR(50), IN itemName VARCHAR(200))
    CALL cspx_GetLookup('ConfigData', siteID, configClass, itemName)$$

CREATE PROCEDURE csp_GetUserConfigLookup3(IN siteID VARCHAR(10), IN configClass VARCHAR(50), IN itemName VARCHAR(200))
    CALL cspx_GetLookup('UserConfigData', siteID, configClass, itemName)$$

CREATE PROCEDURE csp_UpdateConfigEntry(IN recordID CHAR(36), IN siteID VARCHAR(10), IN configClass VARCHAR(50), IN xValue LONGTEXT, IN overwriteExistingValue BOOLEAN)
BEGIN
    DECLARE id CHAR(36) DEFAULT recordID;
    CALL cspx_PutEntry('ConfigData', id, siteID, configClass, xValue, overwriteExistingValue, FALSE);
    SELECT id AS RecordID;
END$$

CREATE PROCEDURE csp_UpdateUserConfigEntryR2(IN recordID CHAR(36), IN siteID VARCHAR(10), IN configClass VARCHAR(50), IN xValue LONGTEXT, IN overwriteExistingValue BOOLEAN, IN mustPropagateToOtherDas BOOLEAN)
BEGIN
    DECLARE id CHAR(36) DEFAULT recordID;
    CALL cspx_PutEntry('UserConfigData', id, siteID, configClass, xValue, overwriteExistingValue, mustPropagateToOtherDas);
    SELECT id AS RecordID;
END$$

CREATE PROCEDURE csp_UpdateConfigEntryMultiple(IN siteID VARCHAR(10), IN xNewData LONGTEXT)
    CALL cspx_PutEntries('ConfigData', siteID, xNewData)$$

CREATE PROCEDURE csp_UpdateUserConfigEntryMultiple(IN siteID VARCHAR(10), IN xNewData LONGTEXT)
    CALL cspx_PutEntries('UserConfigData', siteID, xNewData)$$

CREATE PROCEDURE csp_DeleteConfigEntry(IN recordID CHAR(36))
    DELETE c FROM ConfigData c WHERE c.RecordID = recordID$$

CREATE PROCEDURE csp_DeleteUserConfigEntry(IN recordID CHAR(36))
    DELETE c FROM UserConfigData c WHERE c.RecordID = recordID$$

CREATE PROCEDURE csp_DeleteConfigDataAll(IN siteID VARCHAR(10))
BEGIN
    DELETE c FROM ConfigData c WHERE c.SiteID = siteID;
    SELECT ROW_COUNT() AS RecordsDeleted;
END$$

CREATE PROCEDURE csp_DeleteUserConfigDataAllR2(IN siteID VARCHAR(10), IN mustPropagateToOtherDas BOOLEAN)
BEGIN
    DELETE c FROM UserConfigData c WHERE c.SiteID = siteID;
    SELECT ROW_COUNT() AS RecordsDeleted;
END$$

CREATE PROCEDURE csp_DeleteUserConfigLookupR3(IN siteID VARCHAR(10), IN configClass VARCHAR(50), IN itemName VARCHAR(200), IN mustPropagateToOtherDas BOOLEAN)
BEGIN
    DELETE c FROM UserConfigData c
    WHERE c.SiteID = siteID AND c.ConfigClass = configClass AND fn_XmlText(ExtractValue(c.XValue, '/ItemName[1]')) = itemName;
    SELECT ROW_COUNT() AS RecordsDeleted;
END$$

CREATE PROCEDURE csp_GetUserName()
    SELECT SUBSTRING_INDEX(USER(), '@', 1) AS UserName$$

CREATE PROCEDURE csp_GetDBInfo()
    SELECT DATABASE() AS DatabaseName, VERSION() AS ServerVersion$$

CREATE PROCEDURE csp_DatabaseBackupUtility_VerifyConfigDB()
    SELECT EXISTS (SELECT 1 FROM information_schema.TABLES t WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = 'Acct') AS AcctTableExists,
        (SELECT MAX(c.ModDate) FROM ConfigData c) AS ConfigDataLatestModDate$$

DELIMITER ;
