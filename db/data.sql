-- TalvaRoData: the Data database's tables and the procedures CedarDBData calls (MariaDB dialect).
-- Parameters carry the names the code sends (without '@'); columns come back in the order the code
-- reads them. Table columns are always qualified, because a bare name would be the parameter.

DROP TABLE IF EXISTS DataPoints;
CREATE TABLE DataPoints (
    RecordID CHAR(36) NOT NULL,
    SiteID VARCHAR(10) NOT NULL,
    TagID INT NOT NULL,
    IntervalType VARCHAR(4) NOT NULL,
    StartDate DATETIME NOT NULL,
    NValue DECIMAL(19,7) NULL,
    MC INT NULL,
    EditCount INT NOT NULL DEFAULT 0,
    -- An XML fragment: <TextValue>, and <History Desc="..."><NValue/><MC/></History> per description.
    XValue LONGTEXT NULL,
    -- An XML fragment: <Downtime> and/or <Excursion>, each with <SourceTagID> and <IsExcludable>.
    OccData LONGTEXT NULL,
    DasRole VARCHAR(20) NULL,
    IsLocked BOOLEAN NOT NULL DEFAULT FALSE,
    -- 1 for a downtime, 2 for an excursion, 3 for both, 0 for none.
    OccStatus INT AS (IF(ExtractValue(COALESCE(OccData, ''), 'count(/Downtime)') > 0, 1, 0)
                      + IF(ExtractValue(COALESCE(OccData, ''), 'count(/Excursion)') > 0, 2, 0)) VIRTUAL,
    -- When the point was last written: what csp_GetDaysWithModifiedData looks at.
    ModDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3) ON UPDATE CURRENT_TIMESTAMP(3),
    PRIMARY KEY (RecordID),
    UNIQUE KEY UK_DataPoints (SiteID, TagID, IntervalType, StartDate)
);

DROP TABLE IF EXISTS Constants;
CREATE TABLE Constants (
    RecordID CHAR(36) NOT NULL,
    SiteID VARCHAR(10) NOT NULL,
    ConstClass VARCHAR(50) NOT NULL,
    ConstID VARCHAR(100) NOT NULL,
    -- NULL: open on that side.
    StartDate DATETIME NULL,
    EndDate DATETIME NULL,
    NValue DECIMAL(19,7) NULL,
    XValue LONGTEXT NULL,
    PRIMARY KEY (RecordID),
    KEY IX_Constants (SiteID, ConstClass, ConstID)
);

DELIMITER $$

-- A data point's XValue after an edit. When the edit changes the value or MC, the values from before
-- the first edit are kept as <History Desc="Original">, and those from before the first edit of the
-- edit's own description (e.g. "Edit", "HDR") under that Desc; then xValueToAppend is appended.
DROP FUNCTION IF EXISTS fn_EditedXValue$$
CREATE FUNCTION fn_EditedXValue(xValue LONGTEXT, blnValueEdited BOOLEAN, historyDesc VARCHAR(30),
                                nValue DECIMAL(19,7), mc INT, xValueToAppend LONGTEXT) RETURNS LONGTEXT DETERMINISTIC
BEGIN
    DECLARE strDesc VARCHAR(30) DEFAULT 'Original';
    DECLARE strXValue LONGTEXT DEFAULT COALESCE(xValue, '');
    WHILE blnValueEdited AND strDesc IS NOT NULL DO
        IF ExtractValue(strXValue, 'count(/History[@Desc=$strDesc])') = 0 THEN
            SET strXValue = CONCAT(strXValue, '<History Desc="', strDesc, '"><NValue>', COALESCE(nValue, ''),
                                   '</NValue><MC>', COALESCE(mc, ''), '</MC></History>');
        END IF;
        SET strDesc = IF(strDesc = 'Original', historyDesc, NULL);
    END WHILE;
    RETURN NULLIF(CONCAT(strXValue, COALESCE(xValueToAppend, '')), '');
END$$

-- ExtractValue gives text as it stands in the XML; this undoes the five entity references.
DROP FUNCTION IF EXISTS fn_XmlText$$
CREATE FUNCTION fn_XmlText(x LONGTEXT) RETURNS LONGTEXT DETERMINISTIC
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(x, '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&')$$

-- ---- Reading data points -------------------------------------------------------------------

DROP PROCEDURE IF EXISTS csp_GetDataPoints_Basic_R2$$
CREATE PROCEDURE csp_GetDataPoints_Basic_R2(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
                                            IN firstDate DATETIME, IN lastDate DATETIME)
    SELECT d.StartDate, d.NValue, d.MC, COALESCE(d.XValue, '') AS XValue, d.OccData, d.IsLocked, d.OccStatus
    FROM DataPoints d
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND (firstDate IS NULL OR d.StartDate >= firstDate) AND (lastDate IS NULL OR d.StartDate <= lastDate)
    ORDER BY d.StartDate$$

-- Time, value, MC, XValue and occurrence status of the tag's points in the range. With historyDesc the
-- value and MC are those kept under <History Desc=historyDesc> in the XValue (NULL where there are
-- none). A column not loaded stays in its place as NULL; a loaded XValue is "" rather than NULL.
DROP PROCEDURE IF EXISTS csp_GetDataPointsVMCX$$
CREATE PROCEDURE csp_GetDataPointsVMCX(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4), IN firstDate DATETIME,
                                       IN lastDate DATETIME, IN historyDesc VARCHAR(30), IN loadXValue BOOLEAN, IN loadOccStatus BOOLEAN)
    SELECT d.StartDate,
           IF(historyDesc IS NULL, d.NValue, CAST(NULLIF(ExtractValue(d.XValue, '/History[@Desc=$historyDesc]/NValue'), '') AS DECIMAL(19,7))) AS NValue,
           IF(historyDesc IS NULL, d.MC, CAST(NULLIF(ExtractValue(d.XValue, '/History[@Desc=$historyDesc]/MC'), '') AS SIGNED)) AS MC,
           IF(loadXValue, COALESCE(d.XValue, ''), NULL) AS XValue, IF(loadOccStatus, d.OccStatus, NULL) AS OccStatus
    FROM DataPoints d
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND (firstDate IS NULL OR d.StartDate >= firstDate) AND (lastDate IS NULL OR d.StartDate <= lastDate)
    ORDER BY d.StartDate$$

DROP PROCEDURE IF EXISTS csp_GetDataPoints_History$$
CREATE PROCEDURE csp_GetDataPoints_History(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
                                           IN firstDate DATETIME, IN lastDate DATETIME, IN historyDesc VARCHAR(30))
    CALL csp_GetDataPointsVMCX(siteID, tagID, intervalType, firstDate, lastDate, historyDesc, TRUE, TRUE)$$

DROP PROCEDURE IF EXISTS csp_GetDataPoints_BasicVMCX_R2$$
CREATE PROCEDURE csp_GetDataPoints_BasicVMCX_R2(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
                                                IN firstDate DATETIME, IN lastDate DATETIME,
                                                IN loadXValue BOOLEAN, IN loadOccStatus BOOLEAN)
    CALL csp_GetDataPointsVMCX(siteID, tagID, intervalType, firstDate, lastDate, NULL, loadXValue, loadOccStatus)$$

-- Of the tag's last qaIntervalCount points with a value up to lastDate (from earliestDate on, and with
-- an MC in the comma list mcList when one is given), the one at the percentile of their values
-- (nearest rank).
DROP PROCEDURE IF EXISTS csp_GetDataPoint_LookBackPercentileVMC$$
CREATE PROCEDURE csp_GetDataPoint_LookBackPercentileVMC(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
                                                        IN qaIntervalCount INT, IN percentile INT, IN lastDate DATETIME,
                                                        IN earliestDate DATETIME, IN mcList LONGTEXT)
    SELECT r.StartDate, r.NValue, r.MC
    FROM (SELECT b.StartDate, b.NValue, b.MC, ROW_NUMBER() OVER (ORDER BY b.NValue, b.StartDate) AS lngRank,
                 COUNT(*) OVER () AS lngCount
          FROM (SELECT d.StartDate, d.NValue, d.MC
                FROM DataPoints d
                WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType AND d.NValue IS NOT NULL
                  AND d.StartDate <= lastDate AND (earliestDate IS NULL OR d.StartDate >= earliestDate)
                  AND (mcList IS NULL OR FIND_IN_SET(d.MC, REPLACE(mcList, ' ', '')) > 0)
                ORDER BY d.StartDate DESC
                LIMIT qaIntervalCount) b) r
    WHERE r.lngRank = GREATEST(1, CEILING(r.lngCount * percentile / 100))$$

-- The first point from targetDate on whose MC is in the comma list mcList (any MC without a list), or,
-- with sortDescTStamp, the last such point up to targetDate.
DROP PROCEDURE IF EXISTS csp_GetDataPoint_FirstMCMatchVMC$$
CREATE PROCEDURE csp_GetDataPoint_FirstMCMatchVMC(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
                                                  IN targetDate DATETIME, IN sortDescTStamp INT, IN mcList LONGTEXT)
    SELECT d.StartDate, d.NValue, d.MC
    FROM DataPoints d
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND (mcList IS NULL OR FIND_IN_SET(d.MC, REPLACE(mcList, ' ', '')) > 0)
      AND IF(sortDescTStamp, d.StartDate <= targetDate, d.StartDate >= targetDate)
    ORDER BY CASE WHEN sortDescTStamp THEN d.StartDate END DESC, d.StartDate
    LIMIT 1$$

-- A NULL tag or interval type means any.
DROP PROCEDURE IF EXISTS csp_GetEarliestTStamp_DataPoints$$
CREATE PROCEDURE csp_GetEarliestTStamp_DataPoints(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4))
    SELECT MIN(d.StartDate) AS EarliestTStamp
    FROM DataPoints d
    WHERE d.SiteID = siteID AND (tagID IS NULL OR d.TagID = tagID) AND (intervalType IS NULL OR d.IntervalType = intervalType)$$

-- Points with a downtime (showDowntime) or an excursion (showExcursion), by time, or by the tag that
-- caused the occurrence and then time.
DROP PROCEDURE IF EXISTS csp_GetDataPoints_Occurrences$$
CREATE PROCEDURE csp_GetDataPoints_Occurrences(IN siteID VARCHAR(10), IN firstDate DATETIME, IN lastDate DATETIME,
                                               IN showDowntime BOOLEAN, IN showExcursion BOOLEAN, IN orderBySourceTagID BOOLEAN)
    SELECT d.RecordID, d.SiteID, d.TagID, d.IntervalType, d.StartDate, d.NValue, d.MC, d.EditCount,
           COALESCE(d.XValue, '') AS XValue, d.OccData, d.IsLocked
    FROM DataPoints d
    WHERE d.SiteID = siteID
      AND (firstDate IS NULL OR d.StartDate >= firstDate) AND (lastDate IS NULL OR d.StartDate <= lastDate)
      AND ((showDowntime AND d.OccStatus IN (1, 3)) OR (showExcursion AND d.OccStatus IN (2, 3)))
    ORDER BY IF(orderBySourceTagID, CAST(COALESCE(NULLIF(ExtractValue(d.OccData, '/Downtime/SourceTagID'), ''),
                                                  ExtractValue(d.OccData, '/Excursion/SourceTagID')) AS SIGNED), NULL),
             d.StartDate, d.TagID$$

-- ---- Writing data points: locked points are never changed ---------------------------------------

DROP PROCEDURE IF EXISTS csp_InsertDataPoint_VMCX$$
CREATE PROCEDURE csp_InsertDataPoint_VMCX(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4), IN startDate DATETIME,
                                          IN nValue DECIMAL(19,7), IN mc INT, IN xValueToAppend LONGTEXT)
    INSERT INTO DataPoints (RecordID, SiteID, TagID, IntervalType, StartDate, NValue, MC, XValue)
    VALUES (UUID(), siteID, tagID, intervalType, startDate, nValue, mc, xValueToAppend)$$

-- Edits the unlocked points of the range, counting the edit (not called by the code).
DROP PROCEDURE IF EXISTS csp_EditDataPoints$$
CREATE PROCEDURE csp_EditDataPoints(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4), IN firstDate DATETIME,
                                    IN lastDate DATETIME, IN nValue DECIMAL(19,7), IN mc INT, IN updateNValue BOOLEAN,
                                    IN updateMC BOOLEAN, IN xValueToAppend LONGTEXT, IN historyDesc VARCHAR(30))
    UPDATE DataPoints d
    SET d.XValue = fn_EditedXValue(d.XValue, updateNValue OR updateMC, historyDesc, d.NValue, d.MC, xValueToAppend),
        d.NValue = IF(updateNValue, nValue, d.NValue), d.MC = IF(updateMC, mc, d.MC), d.EditCount = d.EditCount + 1
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND d.StartDate BETWEEN firstDate AND lastDate AND NOT d.IsLocked$$

-- Edits the point; a missing point is written with what the flags let through.
DROP PROCEDURE IF EXISTS csp_UpdateDataPoint_VMCXa$$
CREATE PROCEDURE csp_UpdateDataPoint_VMCXa(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4), IN startDate DATETIME,
                                           IN nValue DECIMAL(19,7), IN mc INT, IN updateNValue BOOLEAN, IN updateMC BOOLEAN,
                                           IN xValueToAppend LONGTEXT, IN historyDesc VARCHAR(30))
BEGIN
    IF EXISTS (SELECT 1 FROM DataPoints d WHERE d.SiteID = siteID AND d.TagID = tagID
               AND d.IntervalType = intervalType AND d.StartDate = startDate) THEN
        CALL csp_EditDataPoints(siteID, tagID, intervalType, startDate, startDate, nValue, mc, updateNValue, updateMC,
                                xValueToAppend, historyDesc);
    ELSE
        CALL csp_InsertDataPoint_VMCX(siteID, tagID, intervalType, startDate, IF(updateNValue, nValue, NULL),
                                      IF(updateMC, mc, NULL), xValueToAppend);
    END IF;
END$$

-- Edits the existing points of the range and returns how many were edited.
DROP PROCEDURE IF EXISTS csp_UpdateDataPoints_VMCXa$$
CREATE PROCEDURE csp_UpdateDataPoints_VMCXa(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
                                            IN firstDate DATETIME, IN lastDate DATETIME, IN nValue DECIMAL(19,7), IN mc INT,
                                            IN updateNValue BOOLEAN, IN updateMC BOOLEAN, IN historyDesc VARCHAR(30))
BEGIN
    CALL csp_EditDataPoints(siteID, tagID, intervalType, firstDate, lastDate, nValue, mc, updateNValue, updateMC, NULL, historyDesc);
    SELECT ROW_COUNT() AS RecordCount;
END$$

-- The day is the daily tag's newest point of the interval type. Its value and MC are those of the
-- tag's latest reading under any other interval type from 08:00 the day before up to 08:00 on the day
-- (up to 00:00 with enumDayTrailingIntPrec 1, which leaves the day's own early readings out).
-- Quarter-hour ("15N") readings are left out, or with enumQtrHrBckupBehav 1 used when no other
-- reading is there. The value and MC are stored in the day's point and returned.
DROP PROCEDURE IF EXISTS csp_UpdateDayNVMC_4AllParams_Xa$$
CREATE PROCEDURE csp_UpdateDayNVMC_4AllParams_Xa(IN siteID VARCHAR(10), IN dailyTagID INT, IN intervalType VARCHAR(4),
                                                 IN enumQtrHrBckupBehav INT, IN enumDayTrailingIntPrec INT,
                                                 OUT nValueOutput DECIMAL(19,7), OUT mcOutput INT)
BEGIN
    DECLARE dtmDay DATETIME DEFAULT (SELECT MAX(d.StartDate) FROM DataPoints d
                                     WHERE d.SiteID = siteID AND d.TagID = dailyTagID AND d.IntervalType = intervalType);
    SET nValueOutput = NULL, mcOutput = NULL;
    SELECT r.NValue, r.MC INTO nValueOutput, mcOutput
    FROM DataPoints r
    WHERE r.SiteID = siteID AND r.TagID = dailyTagID AND r.IntervalType <> intervalType AND r.NValue IS NOT NULL
      AND r.StartDate >= DATE(dtmDay) - INTERVAL 16 HOUR
      AND r.StartDate < DATE(dtmDay) + INTERVAL IF(enumDayTrailingIntPrec = 1, 0, 8) HOUR
      AND (r.IntervalType <> '15N' OR enumQtrHrBckupBehav = 1)
    ORDER BY r.IntervalType = '15N', r.StartDate DESC
    LIMIT 1;
    IF nValueOutput IS NOT NULL THEN
        CALL csp_UpdateDataPoint_VMCXa(siteID, dailyTagID, intervalType, dtmDay, nValueOutput, mcOutput, TRUE, TRUE, NULL, NULL);
    END IF;
END$$

-- Edits the point's occurrence data and DAS role, and with updateNValueAndMC its value and MC; a
-- missing point is an error.
DROP PROCEDURE IF EXISTS csp_UpdateDataPoint_VMCO_R2$$
CREATE PROCEDURE csp_UpdateDataPoint_VMCO_R2(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4), IN startDate DATETIME,
                                             IN nValue DECIMAL(19,7), IN mc INT, IN occData LONGTEXT,
                                             IN updateNValueAndMC BOOLEAN, IN historyDesc VARCHAR(30), IN dasRole VARCHAR(20))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM DataPoints d WHERE d.SiteID = siteID AND d.TagID = tagID
                   AND d.IntervalType = intervalType AND d.StartDate = startDate) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No such data point';
    END IF;
    UPDATE DataPoints d
    SET d.OccData = occData, d.DasRole = dasRole
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType AND d.StartDate = startDate
      AND NOT d.IsLocked;
    CALL csp_EditDataPoints(siteID, tagID, intervalType, startDate, startDate, nValue, mc, updateNValueAndMC, updateNValueAndMC,
                            NULL, historyDesc);
END$$

DROP PROCEDURE IF EXISTS csp_UpdateDataPoint_X$$
CREATE PROCEDURE csp_UpdateDataPoint_X(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4), IN startDate DATETIME,
                                       IN xValue LONGTEXT)
    UPDATE DataPoints d
    SET d.XValue = xValue
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType AND d.StartDate = startDate
      AND NOT d.IsLocked$$

-- xNewData holds <DataPoint> nodes, each with <TagID>, <IntervalType>, <StartDate> (yyyy-MM-ddTHH:mm:ss)
-- and <NValue> and/or <MC>; a node with neither deletes its point. Nodes without the first three are
-- not counted; a locked point is counted and left as it is.
DROP PROCEDURE IF EXISTS csp_UpdateDataPointMultiple$$
CREATE PROCEDURE csp_UpdateDataPointMultiple(IN siteID VARCHAR(10), IN xNewData LONGTEXT, OUT nodeCount INT,
                                             OUT updatedCount INT, OUT insertedCount INT, OUT deletedCount INT, OUT lockedCount INT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE lngNodes INT DEFAULT ExtractValue(xNewData, 'count(/DataPoint)');
    DECLARE lngTagID INT;
    DECLARE strIntervalType VARCHAR(4);
    DECLARE dtmStart DATETIME;
    DECLARE strNValue, strMC VARCHAR(40);
    DECLARE blnLocked BOOLEAN;
    SET nodeCount = 0, updatedCount = 0, insertedCount = 0, deletedCount = 0, lockedCount = 0;
    WHILE i <= lngNodes DO
        SET lngTagID = NULLIF(ExtractValue(xNewData, '/DataPoint[$i]/TagID'), ''),
            strIntervalType = NULLIF(fn_XmlText(ExtractValue(xNewData, '/DataPoint[$i]/IntervalType')), ''),
            dtmStart = NULLIF(ExtractValue(xNewData, '/DataPoint[$i]/StartDate'), ''),
            strNValue = ExtractValue(xNewData, '/DataPoint[$i]/NValue'),
            strMC = ExtractValue(xNewData, '/DataPoint[$i]/MC');
        IF lngTagID IS NOT NULL AND strIntervalType IS NOT NULL AND dtmStart IS NOT NULL THEN
            SET nodeCount = nodeCount + 1;
            SET blnLocked = (SELECT d.IsLocked FROM DataPoints d WHERE d.SiteID = siteID AND d.TagID = lngTagID
                             AND d.IntervalType = strIntervalType AND d.StartDate = dtmStart);
            IF blnLocked THEN
                SET lockedCount = lockedCount + 1;
            ELSEIF strNValue = '' AND strMC = '' THEN
                DELETE d FROM DataPoints d
                WHERE d.SiteID = siteID AND d.TagID = lngTagID AND d.IntervalType = strIntervalType AND d.StartDate = dtmStart;
                SET deletedCount = deletedCount + ROW_COUNT();
            ELSE
                SET insertedCount = insertedCount + (blnLocked IS NULL), updatedCount = updatedCount + (blnLocked IS NOT NULL);
                CALL csp_UpdateDataPoint_VMCXa(siteID, lngTagID, strIntervalType, dtmStart, NULLIF(strNValue, ''),
                                               NULLIF(strMC, ''), TRUE, TRUE, NULL, NULL);
            END IF;
        END IF;
        SET i = i + 1;
    END WHILE;
END$$

DROP PROCEDURE IF EXISTS csp_UpdateDataPoints_LockStatus$$
CREATE PROCEDURE csp_UpdateDataPoints_LockStatus(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
                                                 IN firstDate DATETIME, IN lastDate DATETIME, IN isLocked BOOLEAN)
    UPDATE DataPoints d
    SET d.IsLocked = isLocked
    WHERE d.SiteID = siteID AND d.TagID = tagID AND d.IntervalType = intervalType
      AND d.StartDate BETWEEN firstDate AND lastDate$$

-- ---- Constants ---------------------------------------------------------------------------------

-- An empty class or ID matches any; records whose span overlaps the dates (NULL: open) come back.
DROP PROCEDURE IF EXISTS csp_GetConstants$$
CREATE PROCEDURE csp_GetConstants(IN siteID VARCHAR(10), IN constClass VARCHAR(50), IN constID VARCHAR(100),
                                  IN firstDate DATETIME, IN lastDate DATETIME)
    SELECT c.RecordID, c.SiteID, c.ConstClass, c.ConstID, c.StartDate, c.EndDate, c.NValue, c.XValue
    FROM Constants c
    WHERE c.SiteID = siteID AND (COALESCE(constClass, '') = '' OR c.ConstClass = constClass)
      AND (COALESCE(constID, '') = '' OR c.ConstID = constID)
      AND (lastDate IS NULL OR c.StartDate IS NULL OR c.StartDate <= lastDate)
      AND (firstDate IS NULL OR c.EndDate IS NULL OR c.EndDate >= firstDate)
    ORDER BY c.ConstClass, c.ConstID, c.StartDate$$

-- Saves the record under its ID (a new ID when it has none) and returns the ID.
DROP PROCEDURE IF EXISTS csp_UpdateConstant$$
CREATE PROCEDURE csp_UpdateConstant(IN recordID CHAR(36), IN siteID VARCHAR(10), IN constClass VARCHAR(50), IN constID VARCHAR(100),
                                    IN startDate DATETIME, IN endDate DATETIME, IN nValue DECIMAL(19,7), IN xValue LONGTEXT)
BEGIN
    DECLARE strRecordID CHAR(36) DEFAULT IF(COALESCE(recordID, '00000000-0000-0000-0000-000000000000')
                                             = '00000000-0000-0000-0000-000000000000', UUID(), recordID);
    INSERT INTO Constants (RecordID, SiteID, ConstClass, ConstID, StartDate, EndDate, NValue, XValue)
    VALUES (strRecordID, siteID, constClass, constID, startDate, endDate, nValue, xValue)
    ON DUPLICATE KEY UPDATE SiteID = VALUES(SiteID), ConstClass = VALUES(ConstClass), ConstID = VALUES(ConstID),
        StartDate = VALUES(StartDate), EndDate = VALUES(EndDate), NValue = VALUES(NValue), XValue = VALUES(XValue);
    SELECT strRecordID AS RecordID;
END$$

DROP PROCEDURE IF EXISTS csp_DeleteConstant$$
CREATE PROCEDURE csp_DeleteConstant(IN recordID CHAR(36))
    DELETE c FROM Constants c WHERE c.RecordID = recordID$$

DELIMITER ;

-- QA records
-- QADaily (daily calibrations and checks) and QATests (linearity, CGA and other tests) share one
-- layout, in the order the loader reads it. RecordID is indexed but not unique: a record that
-- arrives twice stays twice, and the readers by GUID report the extra rows. XValue holds the
-- record's XML fragment.
DROP VIEW IF EXISTS vwQARecords;
DROP VIEW IF EXISTS vwQADailyCombined;
DROP TABLE IF EXISTS QADaily;
DROP TABLE IF EXISTS QATests;
CREATE TABLE QADaily (
    RecordID CHAR(36) NOT NULL,
    SiteID VARCHAR(10) NOT NULL,
    TagID INT NOT NULL,
    SourceTagID INT NULL,
    Parameter VARCHAR(20) NULL,
    SpanScale VARCHAR(10) NULL,
    TestType VARCHAR(30) NULL,
    QAStartDate DATETIME(3) NULL,
    QAEndDate DATETIME(3) NULL,
    Result VARCHAR(30) NULL,
    XValue LONGTEXT NULL,
    -- 'Y' for a record whose result is OK.
    OkFlag CHAR(1) AS (IF(Result = 'OK', 'Y', 'N')) VIRTUAL,
    KEY IX_RecordID (RecordID),
    KEY IX_SiteStart (SiteID, QAStartDate)
);
CREATE TABLE QATests LIKE QADaily;

-- Both tables, each row marked with its table's name after the columns the loader reads.
CREATE VIEW vwQARecords AS
    SELECT d.*, 'QADaily' AS QATable FROM QADaily d
    UNION ALL
    SELECT t.*, 'QATests' AS QATable FROM QATests t;

-- One row per daily calibration: the zero record (GasLevel ZERO in its XValue) and the upscale
-- record (any other level) of one tag, parameter, span scale and test type with the same start
-- date. Where a side has more than one record, the first by RecordID is taken and IsDuplicate is
-- set. The columns are in the order the loader reads them.
CREATE VIEW vwQADailyCombined AS
    WITH c AS (
        SELECT q.*, IF(UPPER(ExtractValue(COALESCE(q.XValue, ''), '/GasLevel')) = 'ZERO', 'Z', 'U') AS Side
        FROM QADaily q),
    n AS (
        SELECT c.*, ROW_NUMBER() OVER (PARTITION BY c.SiteID, c.TagID, c.Parameter, c.SpanScale, c.TestType,
                                       c.QAStartDate, c.Side ORDER BY c.RecordID) AS Nr
        FROM c)
    SELECT k.SiteID, k.TagID, k.Parameter, k.SpanScale, k.TestType, k.QAStartDate,
           z.RecordID AS ZeroRecordID, z.Result AS ZeroResult, z.XValue AS ZeroXValue,
           u.RecordID AS UpscaleRecordID, u.Result AS UpscaleResult, u.XValue AS UpscaleXValue,
           k.MaxNr > 1 AS IsDuplicate, z.SourceTagID AS ZeroSourceTagID, u.SourceTagID AS UpscaleSourceTagID
    FROM (SELECT n.SiteID, n.TagID, n.Parameter, n.SpanScale, n.TestType, n.QAStartDate, MAX(n.Nr) AS MaxNr
          FROM n GROUP BY n.SiteID, n.TagID, n.Parameter, n.SpanScale, n.TestType, n.QAStartDate) k
    LEFT JOIN n z ON z.Side = 'Z' AND z.Nr = 1 AND z.SiteID = k.SiteID AND z.TagID = k.TagID AND z.QAStartDate <=> k.QAStartDate
         AND z.Parameter <=> k.Parameter AND z.SpanScale <=> k.SpanScale AND z.TestType <=> k.TestType
    LEFT JOIN n u ON u.Side = 'U' AND u.Nr = 1 AND u.SiteID = k.SiteID AND u.TagID = k.TagID AND u.QAStartDate <=> k.QAStartDate
         AND u.Parameter <=> k.Parameter AND u.SpanScale <=> k.SpanScale AND u.TestType <=> k.TestType;

DELIMITER $$

-- The QA readers of one table (qaTable). NULL (an empty string or a zero ID on the caller's side)
-- means "any"; the tag lists and testTypes are comma lists; the dates bound QAStartDate.
-- timeStatus: 0 every record, 1 the latest and 2 the earliest record of all those found
-- (ties kept). sortOrder: 0 by time, 1 by tag, 2 by source tag, then by time.
DROP PROCEDURE IF EXISTS csp_QAReadCore$$
CREATE PROCEDURE csp_QAReadCore(IN qaTable VARCHAR(10), IN timeStatus INT, IN siteID VARCHAR(10),
        IN tagIDs LONGTEXT, IN sourceTagIDs LONGTEXT, IN parameter VARCHAR(20), IN spanScale VARCHAR(10),
        IN testTypes LONGTEXT, IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN result VARCHAR(30),
        IN sortOrder INT, IN onlyNonOk BOOLEAN)
    SELECT q.*
    FROM (SELECT r.*, RANK() OVER (ORDER BY CASE WHEN timeStatus = 2 THEN r.QAStartDate END, r.QAStartDate DESC) AS Rk
          FROM vwQARecords r
          WHERE r.QATable = qaTable AND r.SiteID = siteID
            AND (tagIDs IS NULL OR FIND_IN_SET(r.TagID, REPLACE(tagIDs, ' ', '')) > 0)
            AND (sourceTagIDs IS NULL OR FIND_IN_SET(r.SourceTagID, REPLACE(sourceTagIDs, ' ', '')) > 0)
            AND (parameter IS NULL OR r.Parameter = parameter) AND (spanScale IS NULL OR r.SpanScale = spanScale)
            AND (testTypes IS NULL OR FIND_IN_SET(r.TestType, REPLACE(testTypes, ' ', '')) > 0)
            AND (firstDate IS NULL OR r.QAStartDate >= firstDate) AND (lastDate IS NULL OR r.QAStartDate <= lastDate)
            AND (result IS NULL OR r.Result = result) AND NOT (COALESCE(onlyNonOk, FALSE) AND r.OkFlag = 'Y')) q
    WHERE timeStatus = 0 OR q.Rk = 1
    ORDER BY CASE sortOrder WHEN 1 THEN q.TagID WHEN 2 THEN q.SourceTagID END, q.QAStartDate, q.TagID, q.TestType, q.RecordID$$

DROP PROCEDURE IF EXISTS csp_GetQADaily2$$
CREATE PROCEDURE csp_GetQADaily2(IN siteID VARCHAR(10), IN tagID INT, IN sourceTagID INT, IN parameter VARCHAR(20),
        IN spanScale VARCHAR(10), IN testTypes LONGTEXT, IN firstDate DATETIME(3), IN lastDate DATETIME(3),
        IN result VARCHAR(30), IN orderBy INT, IN onlyReturnNonOkRecords BOOLEAN)
    CALL csp_QAReadCore('QADaily', 0, siteID, tagID, sourceTagID, parameter, spanScale, testTypes, firstDate, lastDate,
                        result, orderBy, onlyReturnNonOkRecords)$$

DROP PROCEDURE IF EXISTS csp_GetQADailyLatest$$
CREATE PROCEDURE csp_GetQADailyLatest(IN siteID VARCHAR(10), IN tagID INT, IN sourceTagID INT, IN parameter VARCHAR(20),
        IN spanScale VARCHAR(10), IN testTypes LONGTEXT, IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN result VARCHAR(30))
    CALL csp_QAReadCore('QADaily', 1, siteID, tagID, sourceTagID, parameter, spanScale, testTypes, firstDate, lastDate, result, 0, FALSE)$$

DROP PROCEDURE IF EXISTS csp_GetQADailyEarliest$$
CREATE PROCEDURE csp_GetQADailyEarliest(IN siteID VARCHAR(10), IN tagID INT, IN sourceTagID INT, IN parameter VARCHAR(20),
        IN spanScale VARCHAR(10), IN testTypes LONGTEXT, IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN result VARCHAR(30))
    CALL csp_QAReadCore('QADaily', 2, siteID, tagID, sourceTagID, parameter, spanScale, testTypes, firstDate, lastDate, result, 0, FALSE)$$

DROP PROCEDURE IF EXISTS csp_GetQATests$$
CREATE PROCEDURE csp_GetQATests(IN siteID VARCHAR(10), IN tagID INT, IN sourceTagID INT, IN parameter VARCHAR(20),
        IN spanScale VARCHAR(10), IN testTypes LONGTEXT, IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN result VARCHAR(30))
    CALL csp_QAReadCore('QATests', 0, siteID, tagID, sourceTagID, parameter, spanScale, testTypes, firstDate, lastDate, result, 0, FALSE)$$

DROP PROCEDURE IF EXISTS csp_GetQATestsLatest$$
CREATE PROCEDURE csp_GetQATestsLatest(IN siteID VARCHAR(10), IN tagID INT, IN sourceTagID INT, IN parameter VARCHAR(20),
        IN spanScale VARCHAR(10), IN testTypes LONGTEXT, IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN result VARCHAR(30))
    CALL csp_QAReadCore('QATests', 1, siteID, tagID, sourceTagID, parameter, spanScale, testTypes, firstDate, lastDate, result, 0, FALSE)$$

DROP PROCEDURE IF EXISTS csp_GetQATestsEarliest$$
CREATE PROCEDURE csp_GetQATestsEarliest(IN siteID VARCHAR(10), IN tagID INT, IN sourceTagID INT, IN parameter VARCHAR(20),
        IN spanScale VARCHAR(10), IN testTypes LONGTEXT, IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN result VARCHAR(30))
    CALL csp_QAReadCore('QATests', 2, siteID, tagID, sourceTagID, parameter, spanScale, testTypes, firstDate, lastDate, result, 0, FALSE)$$

DROP PROCEDURE IF EXISTS csp_GetQADaily_TagLists$$
CREATE PROCEDURE csp_GetQADaily_TagLists(IN siteID VARCHAR(10), IN tagIDs LONGTEXT, IN sourceTagIDs LONGTEXT,
        IN firstDate DATETIME(3), IN lastDate DATETIME(3), IN orderBySourceTagID BOOLEAN, IN onlyReturnNonOkRecords BOOLEAN)
    CALL csp_QAReadCore('QADaily', 0, siteID, tagIDs, sourceTagIDs, NULL, NULL, NULL, firstDate, lastDate, NULL,
                        IF(orderBySourceTagID, 2, 0), onlyReturnNonOkRecords)$$

DROP PROCEDURE IF EXISTS csp_GetQADaily1Guid$$
CREATE PROCEDURE csp_GetQADaily1Guid(IN recordID CHAR(36))
    SELECT r.* FROM vwQARecords r WHERE r.QATable = 'QADaily' AND r.RecordID = recordID$$

DROP PROCEDURE IF EXISTS csp_GetQATests1Guid$$
CREATE PROCEDURE csp_GetQATests1Guid(IN recordID CHAR(36))
    SELECT r.* FROM vwQARecords r WHERE r.QATable = 'QATests' AND r.RecordID = recordID$$

-- With one date only, the 24 hours after firstDate or before lastDate.
DROP PROCEDURE IF EXISTS csp_GetQADailyCount$$
CREATE PROCEDURE csp_GetQADailyCount(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3))
    SELECT COUNT(*) AS QACount
    FROM QADaily q
    WHERE q.SiteID = siteID
      AND q.QAStartDate >= COALESCE(firstDate, lastDate - INTERVAL 1 DAY, q.QAStartDate)
      AND q.QAStartDate <= COALESCE(lastDate, firstDate + INTERVAL 1 DAY, q.QAStartDate)$$

-- Saves the record in qaTable under its ID (a new ID when it has none) and returns the ID. The
-- table name is one of the two literals below; every value goes through EXECUTE ... USING.
DROP PROCEDURE IF EXISTS csp_QASave$$
CREATE PROCEDURE csp_QASave(IN qaTable VARCHAR(10), IN recordID CHAR(36), IN siteID VARCHAR(10), IN tagID INT,
        IN sourceTagID INT, IN parameter VARCHAR(20), IN spanScale VARCHAR(10), IN testType VARCHAR(30),
        IN qaStartDate DATETIME(3), IN qaEndDate DATETIME(3), IN result VARCHAR(30), IN xValue LONGTEXT)
BEGIN
    DECLARE strRecordID CHAR(36) DEFAULT COALESCE(recordID, UUID());
    SET @strSql = CONCAT('UPDATE ', qaTable, ' q SET q.SiteID = ?, q.TagID = ?, q.SourceTagID = ?, q.Parameter = ?, ',
                         'q.SpanScale = ?, q.TestType = ?, q.QAStartDate = ?, q.QAEndDate = ?, q.Result = ?, q.XValue = ? ',
                         'WHERE q.RecordID = ?');
    PREPARE stmt FROM @strSql;
    EXECUTE stmt USING siteID, tagID, sourceTagID, parameter, spanScale, testType, qaStartDate, qaEndDate, result, xValue, strRecordID;
    IF ROW_COUNT() = 0 THEN
        SET @strSql = CONCAT('INSERT INTO ', qaTable, ' (SiteID, TagID, SourceTagID, Parameter, SpanScale, TestType, ',
                             'QAStartDate, QAEndDate, Result, XValue, RecordID) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)');
        DEALLOCATE PREPARE stmt;
        PREPARE stmt FROM @strSql;
        EXECUTE stmt USING siteID, tagID, sourceTagID, parameter, spanScale, testType, qaStartDate, qaEndDate, result, xValue, strRecordID;
    END IF;
    DEALLOCATE PREPARE stmt;
    SELECT strRecordID AS RecordID;
END$$

DROP PROCEDURE IF EXISTS csp_UpdateQADaily$$
CREATE PROCEDURE csp_UpdateQADaily(IN recordID CHAR(36), IN siteID VARCHAR(10), IN tagID INT, IN sourceTagID INT,
        IN parameter VARCHAR(20), IN spanScale VARCHAR(10), IN testType VARCHAR(30), IN qaStartDate DATETIME(3),
        IN qaEndDate DATETIME(3), IN result VARCHAR(30), IN xValue LONGTEXT)
    CALL csp_QASave('QADaily', recordID, siteID, tagID, sourceTagID, parameter, spanScale, testType, qaStartDate, qaEndDate, result, xValue)$$

DROP PROCEDURE IF EXISTS csp_UpdateQATest$$
CREATE PROCEDURE csp_UpdateQATest(IN recordID CHAR(36), IN siteID VARCHAR(10), IN tagID INT, IN sourceTagID INT,
        IN parameter VARCHAR(20), IN spanScale VARCHAR(10), IN testType VARCHAR(30), IN qaStartDate DATETIME(3),
        IN qaEndDate DATETIME(3), IN result VARCHAR(30), IN xValue LONGTEXT)
    CALL csp_QASave('QATests', recordID, siteID, tagID, sourceTagID, parameter, spanScale, testType, qaStartDate, qaEndDate, result, xValue)$$

DROP PROCEDURE IF EXISTS csp_DeleteQADaily$$
CREATE PROCEDURE csp_DeleteQADaily(IN recordID CHAR(36))
    DELETE q FROM QADaily q WHERE q.RecordID = recordID$$

DROP PROCEDURE IF EXISTS csp_DeleteQATest$$
CREATE PROCEDURE csp_DeleteQATest(IN recordID CHAR(36))
    DELETE q FROM QATests q WHERE q.RecordID = recordID$$

-- The combined daily calibrations (vwQADailyCombined): the newest topCount of one tag and test
-- type starting on or before qaStartDate, or those of the tag lists in a date range.
DROP PROCEDURE IF EXISTS csp_GetQADailyCombinedTop$$
CREATE PROCEDURE csp_GetQADailyCombinedTop(IN siteID VARCHAR(10), IN tagID INT, IN testType VARCHAR(30),
        IN qaStartDate DATETIME(3), IN topCount INT)
    SELECT v.* FROM vwQADailyCombined v
    WHERE v.SiteID = siteID AND (tagID IS NULL OR v.TagID = tagID) AND (testType IS NULL OR v.TestType = testType)
      AND (qaStartDate IS NULL OR v.QAStartDate <= qaStartDate)
    ORDER BY v.QAStartDate DESC, v.TagID
    LIMIT topCount$$

DROP PROCEDURE IF EXISTS csp_GetQADailyCombined_TagLists$$
CREATE PROCEDURE csp_GetQADailyCombined_TagLists(IN siteID VARCHAR(10), IN tagIDs LONGTEXT, IN sourceTagIDs LONGTEXT,
        IN firstDate DATETIME(3), IN lastDate DATETIME(3))
    SELECT v.* FROM vwQADailyCombined v
    WHERE v.SiteID = siteID AND (tagIDs IS NULL OR FIND_IN_SET(v.TagID, REPLACE(tagIDs, ' ', '')) > 0)
      AND (sourceTagIDs IS NULL OR FIND_IN_SET(v.ZeroSourceTagID, REPLACE(sourceTagIDs, ' ', '')) > 0
           OR FIND_IN_SET(v.UpscaleSourceTagID, REPLACE(sourceTagIDs, ' ', '')) > 0)
      AND (firstDate IS NULL OR v.QAStartDate >= firstDate) AND (lastDate IS NULL OR v.QAStartDate <= lastDate)
    ORDER BY v.TagID, v.QAStartDate$$

DELIMITER ;

-- Cylinders, purges, changed days, DB info

DROP TABLE IF EXISTS CylinderCertImages;
DROP TABLE IF EXISTS Cylinders;
-- A site's gas cylinders, known by SiteID and CylID. State: INUSE, NEWINUSE or SPARE from the
-- cylinder coordinator's results, UPDATED from its in-use updates, ERROR from its error report.
CREATE TABLE Cylinders (
    RecordID CHAR(36) NOT NULL,
    SiteID VARCHAR(10) NOT NULL,
    CylID VARCHAR(50) NOT NULL,
    ExpDate DATE NULL,
    VendorID VARCHAR(50) NULL,
    EpaGasTypeCode VARCHAR(50) NULL,
    -- Quotes may stand as &quot;, which the reader turns back into ".
    ComponentGases LONGTEXT NULL,
    UsedForQA BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedByHmiEdit BOOLEAN NOT NULL DEFAULT FALSE,
    State VARCHAR(20) NULL,
    ErrorInfo LONGTEXT NULL,
    -- The file of the cylinder's cert image, NULL without one.
    CertImageFilePath VARCHAR(260) NULL,
    ModDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3) ON UPDATE CURRENT_TIMESTAMP(3),
    PRIMARY KEY (RecordID),
    UNIQUE KEY UK_Cylinders (SiteID, CylID)
);

-- A cylinder's certificate image; orphaned when no cylinder has its CylRecordID.
CREATE TABLE CylinderCertImages (
    CylRecordID CHAR(36) NOT NULL,
    FilePath VARCHAR(260) NOT NULL,
    ModDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3) ON UPDATE CURRENT_TIMESTAMP(3),
    PRIMARY KEY (CylRecordID)
);

DELIMITER $$

-- ---- Cylinders ---------------------------------------------------------------------------------

-- CYLCOORDINATOR: every cylinder of the site, with its state; any other state: the site's cylinders
-- in that state (UPDATED).
DROP PROCEDURE IF EXISTS csp_Cylinder_GetCylRecords$$
CREATE PROCEDURE csp_Cylinder_GetCylRecords(IN siteID VARCHAR(10), IN state VARCHAR(20))
    SELECT c.RecordID, c.SiteID, c.CylID, c.ExpDate, c.VendorID, c.EpaGasTypeCode, c.ComponentGases,
           c.UsedForQA, c.CreatedByHmiEdit, c.State
    FROM Cylinders c
    WHERE c.SiteID = siteID AND (state = 'CYLCOORDINATOR' OR c.State = state)
    ORDER BY c.CylID$$

-- Changes whenever one of the site's cylinders changes; 0 without cylinders.
DROP PROCEDURE IF EXISTS csp_Cylinder_Checksum$$
CREATE PROCEDURE csp_Cylinder_Checksum(IN siteID VARCHAR(10), OUT checksum INT)
    SELECT COALESCE(BIT_XOR(CRC32(CONCAT_WS('|', c.RecordID, c.CylID, c.ExpDate, c.VendorID, c.EpaGasTypeCode,
                    c.ComponentGases, c.UsedForQA, c.CreatedByHmiEdit, c.State, c.ErrorInfo, c.CertImageFilePath))), 0)
           & 2147483647 INTO checksum
    FROM Cylinders c
    WHERE c.SiteID = siteID$$

-- Deletes the orphaned cert images, then sets each cylinder's CertImageFilePath from its image (NULL
-- without one); returns how many orphans there were.
DROP PROCEDURE IF EXISTS csp_Cylinder_ManageCertImageOrphanedRecords$$
CREATE PROCEDURE csp_Cylinder_ManageCertImageOrphanedRecords()
BEGIN
    DELETE i FROM CylinderCertImages i WHERE NOT EXISTS (SELECT 1 FROM Cylinders c WHERE c.RecordID = i.CylRecordID);
    SELECT ROW_COUNT() AS OrphanCount;
    UPDATE Cylinders c LEFT JOIN CylinderCertImages i ON i.CylRecordID = c.RecordID SET c.CertImageFilePath = i.FilePath;
END$$

-- Saves one cylinder, known by site and cylinder ID (a new one gets a new RecordID); a NULL keeps
-- the stored value.
DROP PROCEDURE IF EXISTS csp_Cylinder_SaveOne$$
CREATE PROCEDURE csp_Cylinder_SaveOne(IN strSiteID VARCHAR(10), IN strCylID VARCHAR(50), IN dtmExpDate DATE,
                                      IN strVendorID VARCHAR(50), IN strGasTypeCode VARCHAR(50), IN strComponentGases LONGTEXT,
                                      IN blnUsedForQA BOOLEAN, IN blnCreatedByHmiEdit BOOLEAN, IN strState VARCHAR(20),
                                      IN strErrorInfo LONGTEXT)
    INSERT INTO Cylinders (RecordID, SiteID, CylID, ExpDate, VendorID, EpaGasTypeCode, ComponentGases, UsedForQA,
                           CreatedByHmiEdit, State, ErrorInfo)
    VALUES (UUID(), strSiteID, strCylID, dtmExpDate, strVendorID, strGasTypeCode, strComponentGases,
            COALESCE(blnUsedForQA, FALSE), COALESCE(blnCreatedByHmiEdit, FALSE), strState, strErrorInfo)
    ON DUPLICATE KEY UPDATE ExpDate = COALESCE(dtmExpDate, ExpDate), VendorID = COALESCE(strVendorID, VendorID),
        EpaGasTypeCode = COALESCE(strGasTypeCode, EpaGasTypeCode), ComponentGases = COALESCE(strComponentGases, ComponentGases),
        UsedForQA = COALESCE(blnUsedForQA, UsedForQA), CreatedByHmiEdit = COALESCE(blnCreatedByHmiEdit, CreatedByHmiEdit),
        State = COALESCE(strState, State), ErrorInfo = COALESCE(strErrorInfo, ErrorInfo)$$

-- Saves a cylinder list, each cylinder with the given state (NULL: kept). The XML form: <Cylinders>
-- holding one <Cylinder> a cylinder, with the elements SiteId (read only where no site is passed),
-- CylId, ExpDate (yyyy-MM-dd), VendorId, EpaGasTypeCode, ComponentGases, UsedForQA and
-- CreatedByHmiEdit (1 or 0), and ErrorInfo; text is decoded, and an element left out keeps the
-- stored value. The JSON form (blnJson): an array of objects with those names as keys, the flags as
-- true or false.
DROP PROCEDURE IF EXISTS csp_Cylinder_SaveList$$
CREATE PROCEDURE csp_Cylinder_SaveList(IN strSiteID VARCHAR(10), IN strCyls LONGTEXT, IN strState VARCHAR(20), IN blnJson BOOLEAN)
BEGIN
    DECLARE i INT DEFAULT 1;
    IF blnJson THEN
        FOR c IN (SELECT j.* FROM JSON_TABLE(COALESCE(strCyls, '[]'), '$[*]' COLUMNS (
                      CylId VARCHAR(50) PATH '$.CylId', ExpDate DATE PATH '$.ExpDate', VendorId VARCHAR(50) PATH '$.VendorId',
                      EpaGasTypeCode VARCHAR(50) PATH '$.EpaGasTypeCode', ComponentGases LONGTEXT PATH '$.ComponentGases',
                      UsedForQA BOOLEAN PATH '$.UsedForQA', CreatedByHmiEdit BOOLEAN PATH '$.CreatedByHmiEdit')) j) DO
            CALL csp_Cylinder_SaveOne(strSiteID, c.CylId, c.ExpDate, c.VendorId, c.EpaGasTypeCode, c.ComponentGases,
                                      c.UsedForQA, c.CreatedByHmiEdit, strState, NULL);
        END FOR;
    END IF;
    WHILE NOT blnJson AND i <= ExtractValue(COALESCE(strCyls, ''), 'count(/Cylinders/Cylinder)') DO
        CALL csp_Cylinder_SaveOne(COALESCE(strSiteID, fn_XmlText(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/SiteId'))),
                                  fn_XmlText(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/CylId')),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/ExpDate'), ''),
                                  NULLIF(fn_XmlText(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/VendorId')), ''),
                                  NULLIF(fn_XmlText(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/EpaGasTypeCode')), ''),
                                  NULLIF(fn_XmlText(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/ComponentGases')), ''),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/UsedForQA'), ''),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/CreatedByHmiEdit'), ''),
                                  strState, NULLIF(fn_XmlText(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/ErrorInfo')), ''));
        SET i = i + 1;
    END WHILE;
END$$

-- The coordinator's three cylinder lists: inUse are saved as INUSE, newInUse as NEWINUSE, dispToSpare as SPARE.
DROP PROCEDURE IF EXISTS csp_Cylinder_SaveCoordinatorLists$$
CREATE PROCEDURE csp_Cylinder_SaveCoordinatorLists(IN strSiteID VARCHAR(10), IN strInUse LONGTEXT, IN strNewInUse LONGTEXT,
                                                   IN strDispToSpare LONGTEXT, IN blnJson BOOLEAN)
BEGIN
    CALL csp_Cylinder_SaveList(strSiteID, strInUse, 'INUSE', blnJson);
    CALL csp_Cylinder_SaveList(strSiteID, strNewInUse, 'NEWINUSE', blnJson);
    CALL csp_Cylinder_SaveList(strSiteID, strDispToSpare, 'SPARE', blnJson);
END$$

DROP PROCEDURE IF EXISTS csp_Cylinder_SaveCylinderCoordinatorResults$$
CREATE PROCEDURE csp_Cylinder_SaveCylinderCoordinatorResults(IN siteID VARCHAR(10), IN inUse LONGTEXT,
                                                             IN newInUse LONGTEXT, IN dispToSpare LONGTEXT)
    CALL csp_Cylinder_SaveCoordinatorLists(siteID, inUse, newInUse, dispToSpare, FALSE)$$

DROP PROCEDURE IF EXISTS csp_Cylinder_SaveCylinderCoordinatorJsonResults$$
CREATE PROCEDURE csp_Cylinder_SaveCylinderCoordinatorJsonResults(IN siteID VARCHAR(10), IN inUse LONGTEXT,
                                                                 IN newInUse LONGTEXT, IN dispToSpare LONGTEXT)
    CALL csp_Cylinder_SaveCoordinatorLists(siteID, inUse, newInUse, dispToSpare, TRUE)$$

DROP PROCEDURE IF EXISTS csp_Cylinder_SaveCylinderCoordinatorUpdateResults$$
CREATE PROCEDURE csp_Cylinder_SaveCylinderCoordinatorUpdateResults(IN siteID VARCHAR(10), IN updateInUse LONGTEXT)
    CALL csp_Cylinder_SaveList(siteID, updateInUse, 'UPDATED', FALSE)$$

-- The cylinders name their SiteId; their state is kept.
DROP PROCEDURE IF EXISTS csp_Cylinder_SaveCylinderUsedByQAResults$$
CREATE PROCEDURE csp_Cylinder_SaveCylinderUsedByQAResults(IN usedByQA LONGTEXT)
    CALL csp_Cylinder_SaveList(NULL, usedByQA, NULL, FALSE)$$

-- The cylinders name their SiteId and carry their ErrorInfo.
DROP PROCEDURE IF EXISTS csp_Cylinder_SaveCylinderErrorInfo$$
CREATE PROCEDURE csp_Cylinder_SaveCylinderErrorInfo(IN errorInfo LONGTEXT)
    CALL csp_Cylinder_SaveList(NULL, errorInfo, 'ERROR', FALSE)$$

-- ---- Range purges: each deletes the site's rows whose time stamp is from firstDate to lastDate (none
-- when a date is NULL) and returns the count, through csp_DeleteRange with its table's names.

DROP PROCEDURE IF EXISTS csp_DeleteRange$$
CREATE PROCEDURE csp_DeleteRange(IN strTable VARCHAR(64), IN strDateColumn VARCHAR(64), IN siteID VARCHAR(10),
                                 IN firstDate DATETIME(3), IN lastDate DATETIME(3))
BEGIN
    EXECUTE IMMEDIATE CONCAT('DELETE FROM ', strTable, ' WHERE SiteID = ? AND ', strDateColumn, ' BETWEEN ? AND ?')
        USING siteID, firstDate, lastDate;
    SELECT ROW_COUNT() AS DeletedCount;
END$$

DROP PROCEDURE IF EXISTS csp_DeleteConstantsRangeR2$$
CREATE PROCEDURE csp_DeleteConstantsRangeR2(IN siteID VARCHAR(10), IN firstDate DATETIME, IN lastDate DATETIME)
    CALL csp_DeleteRange('Constants', 'StartDate', siteID, firstDate, lastDate)$$
DROP PROCEDURE IF EXISTS csp_DeleteDataPointsRangeR2$$
CREATE PROCEDURE csp_DeleteDataPointsRangeR2(IN siteID VARCHAR(10), IN firstDate DATETIME, IN lastDate DATETIME)
    CALL csp_DeleteRange('DataPoints', 'StartDate', siteID, firstDate, lastDate)$$
DROP PROCEDURE IF EXISTS csp_DeleteQADailyRangeR2$$
CREATE PROCEDURE csp_DeleteQADailyRangeR2(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3))
    CALL csp_DeleteRange('QADaily', 'QAStartDate', siteID, firstDate, lastDate)$$
DROP PROCEDURE IF EXISTS csp_DeleteQATestsRangeR2$$
CREATE PROCEDURE csp_DeleteQATestsRangeR2(IN siteID VARCHAR(10), IN firstDate DATETIME(3), IN lastDate DATETIME(3))
    CALL csp_DeleteRange('QATests', 'QAStartDate', siteID, firstDate, lastDate)$$

-- ---- Changed days and database info -------------------------------------------------------------

-- One row a day of the site's data points written since earliestDateToLookFor (ever when NULL): the
-- day's latest write, then its latest time stamp.
DROP PROCEDURE IF EXISTS csp_GetDaysWithModifiedData$$
CREATE PROCEDURE csp_GetDaysWithModifiedData(IN siteID VARCHAR(10), IN earliestDateToLookFor DATETIME(3))
    SELECT MAX(d.ModDate) AS LatestModDate, MAX(d.StartDate) AS LatestTStamp
    FROM DataPoints d
    WHERE d.SiteID = siteID AND (earliestDateToLookFor IS NULL OR d.ModDate >= earliestDateToLookFor)
    GROUP BY DATE(d.StartDate)
    ORDER BY DATE(d.StartDate)$$

DROP PROCEDURE IF EXISTS csp_GetUserName$$
CREATE PROCEDURE csp_GetUserName()
    SELECT SUBSTRING_INDEX(USER(), '@', 1) AS UserName$$

DROP PROCEDURE IF EXISTS csp_GetDBInfo$$
CREATE PROCEDURE csp_GetDBInfo()
    SELECT DATABASE() AS DatabaseName, VERSION() AS ServerVersion$$

-- Whether each cylinder table exists, and its latest ModDate (NULL without the table); a table is only
-- read when it exists.
DROP PROCEDURE IF EXISTS csp_DatabaseBackupUtility_VerifyDataDB$$
CREATE PROCEDURE csp_DatabaseBackupUtility_VerifyDataDB()
BEGIN
    DECLARE blnCylinders BOOLEAN DEFAULT EXISTS (SELECT 1 FROM information_schema.TABLES t
                                                 WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = 'Cylinders');
    DECLARE blnCertImages BOOLEAN DEFAULT EXISTS (SELECT 1 FROM information_schema.TABLES t
                                                  WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = 'CylinderCertImages');
    DECLARE dtmCylinders, dtmCertImages DATETIME(3);
    IF blnCylinders THEN SELECT MAX(c.ModDate) INTO dtmCylinders FROM Cylinders c; END IF;
    IF blnCertImages THEN SELECT MAX(i.ModDate) INTO dtmCertImages FROM CylinderCertImages i; END IF;
    SELECT blnCylinders AS CylindersTableExists, blnCertImages AS CylinderCertImageTableExists,
           dtmCylinders AS CylindersLatestModDate, dtmCertImages AS CylinderCertImagesLatestModDate;
END$$

DELIMITER ;
