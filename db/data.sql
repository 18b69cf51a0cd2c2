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

-- ---- Reading data points -------------------------------------------------------------------

DROP PROCEDURE IF EXISTS csp_GetDataPoints_Basic_R2$$
CREATE PROCEDURE csp_GetDataPoints_Basic_R2(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4),
                                            IN firstDate DATETIME, IN lastDate DATETIME)
    SELECT d.StartDate, d.NValue, d.MC, d.XValue, d.OccData, d.IsLocked, d.OccStatus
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
           d.XValue, d.OccData, d.IsLocked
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

DROP PROCEDURE IF EXISTS csp_UpdateDataPoint_VMCO_R2$$
CREATE PROCEDURE csp_UpdateDataPoint_VMCO_R2(IN siteID VARCHAR(10), IN tagID INT, IN intervalType VARCHAR(4), IN startDate DATETIME,
                                             IN nValue DECIMAL(19,7), IN mc INT, IN occData LONGTEXT,
                                             IN updateNValueAndMC BOOLEAN, IN historyDesc VARCHAR(30), IN dasRole VARCHAR(20))
BEGIN
    UPDATE DataPoints d
    SET d.OccData = occData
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
            strIntervalType = NULLIF(ExtractValue(xNewData, '/DataPoint[$i]/IntervalType'), ''),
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

-- Cylinders, purges, changed days, DB info (issue 6)

-- The QA tables for their range purges, where issue 5's are not there yet.
CREATE TABLE IF NOT EXISTS QADaily (
    RecordID CHAR(36) NOT NULL,
    SiteID VARCHAR(10) NOT NULL,
    TagID INT NOT NULL,
    SourceTagID INT NULL,
    Parameter VARCHAR(20) NULL,
    SpanScale VARCHAR(10) NULL,
    TestType VARCHAR(30) NULL,
    QAStartDate DATETIME NULL,
    QAEndDate DATETIME NULL,
    Result VARCHAR(30) NULL,
    XValue LONGTEXT NULL,
    ModDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3) ON UPDATE CURRENT_TIMESTAMP(3),
    PRIMARY KEY (RecordID)
);
CREATE TABLE IF NOT EXISTS QATests LIKE QADaily;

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
    -- Text as sent: quotes may stand as &quot;, which the reader turns back into ".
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
-- CreatedByHmiEdit (1 or 0), and ErrorInfo; text is kept as sent, and an element left out keeps the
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
        CALL csp_Cylinder_SaveOne(COALESCE(strSiteID, ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/SiteId')),
                                  ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/CylId'),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/ExpDate'), ''),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/VendorId'), ''),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/EpaGasTypeCode'), ''),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/ComponentGases'), ''),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/UsedForQA'), ''),
                                  NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/CreatedByHmiEdit'), ''),
                                  strState, NULLIF(ExtractValue(strCyls, '/Cylinders/Cylinder[$i]/ErrorInfo'), ''));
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
                                 IN firstDate DATETIME, IN lastDate DATETIME)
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
CREATE PROCEDURE csp_DeleteQADailyRangeR2(IN siteID VARCHAR(10), IN firstDate DATETIME, IN lastDate DATETIME)
    CALL csp_DeleteRange('QADaily', 'QAStartDate', siteID, firstDate, lastDate)$$
DROP PROCEDURE IF EXISTS csp_DeleteQATestsRangeR2$$
CREATE PROCEDURE csp_DeleteQATestsRangeR2(IN siteID VARCHAR(10), IN firstDate DATETIME, IN lastDate DATETIME)
    CALL csp_DeleteRange('QATests', 'QAStartDate', siteID, firstDate, lastDate)$$

-- ---- Changed days and database info -------------------------------------------------------------

-- One row a day of the site's data points written since earliestDateToLookFor (ever when NULL): the
-- day's latest write, then its latest time stamp.
DROP PROCEDURE IF EXISTS csp_GetDaysWithModifiedData$$
CREATE PROCEDURE csp_GetDaysWithModifiedData(IN siteID VARCHAR(10), IN earliestDateToLookFor DATETIME)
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

DROP PROCEDURE IF EXISTS csp_DatabaseBackupUtility_VerifyDataDB$$
CREATE PROCEDURE csp_DatabaseBackupUtility_VerifyDataDB()
    SELECT EXISTS (SELECT 1 FROM information_schema.TABLES t
                   WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = 'Cylinders') AS CylindersTableExists,
           EXISTS (SELECT 1 FROM information_schema.TABLES t
                   WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = 'CylinderCertImages') AS CylinderCertImageTableExists,
           (SELECT MAX(c.ModDate) FROM Cylinders c) AS CylindersLatestModDate,
           (SELECT MAX(i.ModDate) FROM CylinderCertImages i) AS CylinderCertImagesLatestModDate$$

DELIMITER ;
