/*
 * Pairs a zero-check and an upscale-check calibration record that share a site, tag, parameter,
 * span scale, test type and start date, and exposes them as one object. The constructor builds
 * both QACalRecord instances, copying the shared arguments into each and the zero- or
 * upscale-specific ones into the matching record. Shared properties read from the zero record
 * first and fall back to the upscale record, and their setters write the same value into both so
 * the pair stays consistent. Per-check properties touch only their own record. Most string setters
 * trim and uppercase their input, but the constructor stores its arguments unchanged.
 */
using ZaltaDex;
using System;

namespace TalvaRo
{
    /// <summary>
    /// Registered under a VB6 object name; the class holds no logic of its own beyond keeping the
    /// two records in step.
    /// </summary>
    [CodeArchitects.VB6Library.VB6Object("TalvaRo.QADailyCombined")]
    public class QADailyCombined
    {
        /// <summary>
        /// Zero-check record, created in the constructor and never reassigned, so it is also the
        /// source for shared getters.
        /// </summary>
        private QACalRecord mZeroCalRecord;
        /// <summary>
        /// Upscale-check record, created alongside the zero record; shared getters use it only when
        /// the zero record or its value is null.
        /// </summary>
        private QACalRecord mUpscaleCalRecord;
        /// <summary>
        /// Kept separately from both records, so it is not copied into either QACalRecord.
        /// </summary>
        private Boolean mIsDuplicate;

        /// <summary>
        /// Constructor for a combined zero/upscale QA daily record as a single object
        /// </summary>
        public QADailyCombined(string siteID, int tagID, string parameter, string spanScale, string testType, DateTime qaStartDate, string zeroRecordGUID, string zeroResult, int zeroSourceTagID, string zeroXValue,
                               string upscaleRecordGUID, string upscaleResult, int upscaleSourceTagID, string upscaleXValue, Boolean isDuplicate)
        {
            // Constructor arguments are assigned as given, without the trim and uppercase that the
            // property setters apply, so " abc" stays " abc" here but becomes "ABC" through
            // SiteID.
            mIsDuplicate = isDuplicate;           

            //Zero Record
            mZeroCalRecord = new QACalRecord();
            mZeroCalRecord.RecordGUID = zeroRecordGUID;
            mZeroCalRecord.SiteID = siteID;
            mZeroCalRecord.TagID = tagID;
            mZeroCalRecord.SourceTagID = zeroSourceTagID;
            mZeroCalRecord.Parameter = parameter;
            mZeroCalRecord.SpanScale = spanScale;
            mZeroCalRecord.TestType = testType;
            mZeroCalRecord.QAStartDate = qaStartDate;
            // The end date starts at DateTime.MinValue for both records; nothing in this class
            // sets it later.
            mZeroCalRecord.QAEndDate = DateTime.MinValue;
            mZeroCalRecord.Result = zeroResult;
            mZeroCalRecord.XValue = zeroXValue;

            //Upscale Record
            mUpscaleCalRecord = new QACalRecord();
            // Shared values go into this record as well, so either record can answer the shared
            // getters.
            mUpscaleCalRecord.RecordGUID = upscaleRecordGUID;
            mUpscaleCalRecord.SiteID = siteID;
            mUpscaleCalRecord.TagID = tagID;
            mUpscaleCalRecord.SourceTagID = upscaleSourceTagID;
            mUpscaleCalRecord.Parameter = parameter;
            mUpscaleCalRecord.SpanScale = spanScale;
            mUpscaleCalRecord.TestType = testType;
            mUpscaleCalRecord.QAStartDate = qaStartDate;
            mUpscaleCalRecord.QAEndDate = DateTime.MinValue;
            mUpscaleCalRecord.Result = upscaleResult;
            mUpscaleCalRecord.XValue = upscaleXValue;
        }

        /// <summary>
        /// Get the <see cref="QACalRecord"/> for the Zero Check.
        /// </summary>
        [Obsolete("Use ZeroCalRecord property instead")]
        public QACalRecord GetZeroCalRecord()
        {
            // Returns the same instance as ZeroCalRecord, so changes made through it show up in
            // the combined properties.
            return this.mZeroCalRecord;
        }

        /// <summary>
        /// Get the <see cref="QACalRecord"/> for the Upscale Check.
        /// </summary>
        [Obsolete("Use UpscaleCalRecord property instead")]
        public QACalRecord GetUpscaleCalRecord()
        {
            return this.mUpscaleCalRecord;
        }

        /// <summary>
        /// Contains the <see cref="QACalRecord"/> for the Zero Check.
        /// </summary>
        public QACalRecord ZeroCalRecord
        {
            // Exposes the live record, not a copy, so edits through it bypass the normalising
            // setters below.
            get { return this.mZeroCalRecord; }
        }

        /// <summary>
        /// Contains the <see cref="QACalRecord"/> for the Upscale Check.
        /// </summary>
        public QACalRecord UpscaleCalRecord
        {
            get { return this.mUpscaleCalRecord; }
        }

        /// <summary>
        /// Shared string property: the getter reads one record, while the setter updates both.
        /// </summary>
        public String SiteID
        {
            get 
            {
                // The ?? falls back when the zero record is null and also when its SiteID is null,
                // so a null zero-side value shows the upscale value. If both records were null,
                // reading the upscale member would throw NullReferenceException.
                return (this.mZeroCalRecord?.SiteID ?? this.mUpscaleCalRecord.SiteID);
            }
            set 
            {
                // Null stays null through the ?. chain; for example "  ab1 " becomes "AB1". The
                // same normalised value goes to both records.
                var uppercaseWithoutWhitespace = value?.Trim()?.ToUpperInvariant();
                

                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.SiteID = uppercaseWithoutWhitespace;

                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.SiteID = uppercaseWithoutWhitespace;
            }
        }

        public Int32 TagID
        {
            get
            {
                // For value types, ?. yields a nullable, so the fallback to the upscale record
                // applies only when the zero record itself is null, never because of the stored
                // value.
                return (this.mZeroCalRecord?.TagID ?? this.mUpscaleCalRecord.TagID);
            }
            set
            {
                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.TagID = value;
                
                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.TagID = value;
            }
        }

        public String Parameter
        {
            get
            {
                return (this.mZeroCalRecord?.Parameter ?? this.mUpscaleCalRecord.Parameter);
            }
            set
            {
                var uppercaseWithoutWhitespace = value?.Trim()?.ToUpperInvariant();

                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.Parameter = uppercaseWithoutWhitespace;

                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.Parameter = uppercaseWithoutWhitespace;
            }
        }

        public String SpanScale
        {
            get
            {
                return (this.mZeroCalRecord?.SpanScale ?? this.mUpscaleCalRecord.SpanScale);
            }
            set
            {
                var uppercaseWithoutWhitespace = value?.Trim()?.ToUpperInvariant();

                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.SpanScale = uppercaseWithoutWhitespace;

                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.SpanScale = uppercaseWithoutWhitespace;
            }
        }

        public String TestType
        {
            get
            {
                return (this.mZeroCalRecord?.TestType ?? this.mUpscaleCalRecord.TestType);
            }
            set
            {
                var uppercaseWithoutWhitespace = value?.Trim()?.ToUpperInvariant();

                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.TestType = uppercaseWithoutWhitespace;

                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.TestType = uppercaseWithoutWhitespace;
            }
        }        

        /// <summary>
        /// Setting the date updates both records; QAEndDate is left untouched.
        /// </summary>
        public DateTime QAStartDate
        {
            get
            {
                // Returns the zero record's start date whenever that record exists.
                return (this.mZeroCalRecord?.QAStartDate ?? this.mUpscaleCalRecord.QAStartDate);
            }
            set
            {
                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.QAStartDate = value;

                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.QAStartDate = value;
            }
        }

        /// <summary>
        /// Read-only view of the shared start date that returns DateTime.MinValue instead of any
        /// date that UtilityFunctions.IsZeroDate flags.
        /// </summary>
        public DateTime QAStartDateOrMinDate 
        {
            get { 
                var date = (this.mZeroCalRecord?.QAStartDate ?? this.mUpscaleCalRecord.QAStartDate);
                // Dates that the check does not flag pass through unchanged.
                return UtilityFunctions.IsZeroDate(date) ? DateTime.MinValue : date;
            }
        }

        public String ZeroRecordGUID
        {
            get
            {
                // Per-check getters return String.Empty instead of null when the record is missing
                // or its value is null.
                return (this.mZeroCalRecord?.RecordGUID ?? String.Empty);
            }
            set
            {
                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.RecordGUID = value;
            }
        }

        public String ZeroResult
        {
            get
            {
                return (this.mZeroCalRecord?.Result ?? String.Empty);
            }
            set
            {
                // Result values are normalised like the shared strings, but only the zero record
                // is written.
                var uppercaseWithoutWhitespace = value?.Trim()?.ToUpperInvariant();

                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.Result = uppercaseWithoutWhitespace;
            }
        }

        public Int32 ZeroSourceTagID
        {
            get
            {
                // Reports 0 when the zero record is absent, so a 0 here cannot be told apart from
                // a stored 0.
                return (this.mZeroCalRecord?.SourceTagID ?? 0);
            }
            set
            {
                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.SourceTagID = value;
            }
        }

        public String ZeroXValue
        {
            get
            {
                // XValue setters store the value as given, without trimming or uppercasing.
                return (this.mZeroCalRecord?.XValue ?? String.Empty);
            }
            set
            {
                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.XValue = value;
            }
        }

        public String UpscaleRecordGUID
        {
            get
            {
                // GUID setters store the value without normalisation, so case and spacing are kept
                // as passed.
                return (this.mUpscaleCalRecord?.RecordGUID ?? String.Empty);
            }
            set
            {
                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.RecordGUID = value;
            }
        }

        public String UpscaleResult
        {
            get
            {
                return (this.mUpscaleCalRecord?.Result ?? String.Empty);
            }
            set
            {
                var uppercaseWithoutWhitespace = value?.Trim()?.ToUpperInvariant();

                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.Result = uppercaseWithoutWhitespace;
            }
        }

        public Int32 UpscaleSourceTagID
        {
            get
            {
                return (this.mUpscaleCalRecord?.SourceTagID ?? 0);
            }
            set
            {
                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.SourceTagID = value;
            }
        }

        public String UpscaleXValue
        {
            get
            {
                return (this.mUpscaleCalRecord?.XValue ?? String.Empty);
            }
            set
            {
                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.XValue = value;
            }
        }

        /// <summary>
        /// CID is not set by the constructor, so it holds whatever QACalRecord gives it by default
        /// until this setter runs.
        /// </summary>
        public String CID 
        {
            get { 
                // Falls back to the upscale CID when the zero CID is null, following the same rule
                // as the other shared strings.
                return this.mZeroCalRecord?.CID ?? this.mUpscaleCalRecord.CID;
            }
            set { 
                // The normalised value is written to both records so they keep the same CID.
                var uppercaseWithoutWhitespace = value?.Trim()?.ToUpperInvariant();

                if (this.mZeroCalRecord != null)
                    this.mZeroCalRecord.CID = uppercaseWithoutWhitespace;

                if (this.mUpscaleCalRecord != null)
                    this.mUpscaleCalRecord.CID = uppercaseWithoutWhitespace;
            }
        }

        /// <summary>
        /// A plain flag with no effect on either record or on any other property.
        /// </summary>
        public Boolean IsDuplicate
        {
            get { return this.mIsDuplicate; }
            set { this.mIsDuplicate = value; }
        }
    }
}
