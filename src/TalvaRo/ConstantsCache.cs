using C7mMsgs;
using ZaltaDex;
using System;
using System.Collections.Generic;
using CodeArchitects.VB6Library;
using Microsoft.VisualBasic;
using static CodeArchitects.VB6Library.VB6Helpers;

namespace TalvaRo
{
	[VB6ObjectAttribute("TalvaRo.ConstantsCache")] 
	public class ConstantsCache : IDisposable
	{
		private IRaiseMsg mirm;
		private CedarDBData mobjDataDB;
		private VB6Dictionary mdicSiteRecordCollections;

		// Profiling
		private StatisticBuilder mobjStatBuilder_RefreshAllCaches;


		// '******* CODE STARTS HERE ******

		protected internal ConstantsCache()
		{
		}

		// 'Pass an initialized IRaiseMsg and an initialized CedarDBData object
		internal void Setup(IRaiseMsg irm, CedarDBData objDataDB)
		{
			mirm = irm;
			mobjDataDB = objDataDB;
			mdicSiteRecordCollections = new VB6Dictionary();
			mobjStatBuilder_RefreshAllCaches = new StatisticBuilder();
			// The description labels the timing this object reports for RefreshAllCaches.
			mobjStatBuilder_RefreshAllCaches.Description = "DBIL-0762:ConstantsCache:RefreshAllCaches";
		}

		// 'Sever references to objects set in Setup()
		internal void Teardown()
		{
			// The dictionary is kept, so cached collections stay in memory until this object is
			// released.
			mobjDataDB = null;
			mirm = null;
		}

		private string GetDictKey(string strSiteID, string strConstClass, string strConstID, bool blnGetDirtyCollection)
		{

			// 'Builds the dictionary key in a standard way
			if (blnGetDirtyCollection)
			{
				// Segments are joined with "+", so an ID that itself contains "+" produces a key
				// that ParseDictKey splits into the wrong parts.
				return strSiteID + "+" + strConstClass + "+" + strConstID + "+dirty";
			}
			else
			{
				return strSiteID + "+" + strConstClass + "+" + strConstID + "+cache";
			}
		}

		private void ParseDictKey(string strKey, ref string strSiteID, ref string strConstClass, ref string strConstID, ref bool blnIsForDirtyCollection)
		{

			// 'Parses the dictionary key; basically the inverse of GetDictKey().
			// 'Even though GetDictKey() currently puts strSiteID alwqs first, don't
			// 'assume that in case it changes in the future.

			dynamic varKey = null;

			try
			{
				strSiteID = "";
				strConstClass = "";
				strConstID = "";
				blnIsForDirtyCollection = false;

				varKey = VB6Helpers.Split(strKey, "+", -1, CompareMethod.Binary);
				strSiteID = VB6Helpers.CStr(varKey[0]);
				strConstClass = VB6Helpers.CStr(varKey[1]);
				strConstID = VB6Helpers.CStr(varKey[2]);
				// Only the fourth segment tells the two collections apart: "dirty" marks the
				// unsaved-changes collection, anything else is treated as the cache. A key with
				// fewer than four segments throws here and is reported through mirm.
				blnIsForDirtyCollection = (varKey[3] == "dirty");
			}
			catch (Exception err)
			{
				VB6Helpers.SetError(err);
				if (mirm != null)
				{
					// Parse failures leave the out values empty and the dirty flag false rather
					// than rethrowing, so RefreshAllCaches goes on with empty IDs.
					mirm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0763: Cannot parse key '" + strKey + "'; " + CStr(Err.Number) + ", " + Err.Description);
				}
			}

		}

		private Collection6 GetCollection(string strSiteID, string strConstClass, string strConstID)
		{
			Collection6 objCollection = null;
			string strKey = GetDictKey(strSiteID, strConstClass, strConstID, false);
			// A missing group is loaded from the database on first use, so each read after the
			// first hits only memory.
			if (!mdicSiteRecordCollections.Exists(strKey))
			{
				RefreshCache(strSiteID, strConstClass, strConstID);
			}

			try
			{
				objCollection = (Collection6)mdicSiteRecordCollections[strKey];
			}
			catch (Exception err)
			{
				VB6Helpers.SetError(err);
				Err.Clear();
				// If the entry cannot be read as a Collection6, an empty collection is returned
				// and the dictionary is left untouched, so the next call tries again.
				objCollection = new Collection6();
			}

			return objCollection;
		}

		private Collection6 GetDirtyCollection(string strSiteID, string strConstClass, string strConstID, bool blnCreateCollectionIfDoesntExist)
		{
			Collection6 objCollection = null;
			string strKey = GetDictKey(strSiteID, strConstClass, strConstID, true);

			// The dirty collection is created only on request; IsDirty passes false so that asking
			// never creates one.
			if (!mdicSiteRecordCollections.Exists(strKey))
			{
				if (!blnCreateCollectionIfDoesntExist)
				{
					return null;
				}

				objCollection = new Collection6();
				mdicSiteRecordCollections.Add(strKey, objCollection);
			}

			return (Collection6)mdicSiteRecordCollections[strKey];
		}

		// Overloaded Version of ClearCache;
		[VB6AnnotationAttribute(GeneratedOverload = true)]
		public void ClearCache(string strSiteID, string strConstClass, string strConstID)
		{
			ClearCache(strSiteID, strConstClass, strConstID, true);
		}

		/// <summary>
		/// Removes records from cache.
		/// </summary>
		[VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, null, true })]
		public void ClearCache(string strSiteID, string strConstClass, string strConstID, bool blnSaveChangesFirst)
		{
			string strKey;

			// Only the cache key is removed; a dirty collection for the same group stays in the
			// dictionary, so IsDirty still reports true afterwards.
			strKey = GetDictKey(strSiteID, strConstClass, strConstID, false);
			if (mdicSiteRecordCollections.Exists(strKey))
			{
				mdicSiteRecordCollections.Remove(strKey);
			}
		}

		// Overloaded Version of RefreshAllCaches;
		[VB6AnnotationAttribute(GeneratedOverload = true)]
		public void RefreshAllCaches()
		{
			RefreshAllCaches(true);
		}

		[VB6AnnotationAttribute(ParamDefaultValues = new object[] { true })]
		public void RefreshAllCaches(bool blnSaveChangesFirst)
		{
			dynamic arrKeys;
			int lngKeyIdx;
			string strKey = "";
			string strSiteID = "";
			string strConstClass = "";
			string strConstID = "";
			bool blnUnused = false;

			// Keys are copied into an array before the loop, because RefreshCache removes and
			// re-adds entries in the dictionary while it is being walked.
			arrKeys = mdicSiteRecordCollections.Keys();
			if (arrKeys != null && IsArray(arrKeys))
			{
				mobjStatBuilder_RefreshAllCaches.StartTiming(null);

				for (lngKeyIdx = LBound(arrKeys); lngKeyIdx <= UBound(arrKeys); lngKeyIdx++)
				{
					strKey = CStr(arrKeys[lngKeyIdx]);
					ParseDictKey(strKey, ref strSiteID, ref strConstClass, ref strConstID, ref blnUnused);
					// Dirty collections are skipped so each group is reloaded once, through its
					// cache key; the dirty key is never reloaded on its own.
					if (blnUnused) continue;

					RefreshCache(strSiteID, strConstClass, strConstID, blnSaveChangesFirst);
				}

				mobjStatBuilder_RefreshAllCaches.StopTiming(mirm);
			}
		}

		// Overloaded Version of RefreshCache;
		[VB6AnnotationAttribute(GeneratedOverload = true)]
		public void RefreshCache(string strSiteID, string strConstClass, string strConstID)
		{
			RefreshCache(strSiteID, strConstClass, strConstID, true);
		}

		/// <summary>
		/// Gets all records from DBIL/DB, so this is a fairly expensive call and shouldn't be
		/// done from clients.
		/// </summary>
		[VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, null, true })]
		public void RefreshCache(string strSiteID, string strConstClass, string strConstID, bool blnSaveChangesFirst)
		{
			Collection6 objCollection = null;
			string strKey = "";

			// If they don't want dirty records saved, find the (potential) collection of
			// dirty records, and munge it first.
			if (!blnSaveChangesFirst)
			{
				strKey = GetDictKey(strSiteID, strConstClass, strConstID, true);
				if (mdicSiteRecordCollections.Exists(strKey))
				{
					mdicSiteRecordCollections.Remove(strKey);
				}
				strKey = "";
			}

			// Munge the cache
			strKey = GetDictKey(strSiteID, strConstClass, strConstID, false);
			if (mdicSiteRecordCollections.Exists(strKey))
			{
				mdicSiteRecordCollections.Remove(strKey);
			}

			// Load the collection from the database (via SessionSetup.asp -> IOS -> TLODB)
			objCollection = mobjDataDB.GetConstantRecords(strSiteID, EmptyDate, EmptyDate, strConstClass, strConstID);

			// Put the collection on the dictionary
			mdicSiteRecordCollections.Add(strKey, objCollection);
		}

		// Returns a Cedar ConstantRecord object that encapsulates the current cache's version of the constant record.
		public ConstantRecord GetConstantRecord(string strSiteID, string strConstClass, string strConstID, DateTime dtmDate)
		{
			Collection6 objCollection;
			ConstantRecord objRecord = null;

			objCollection = GetCollection(strSiteID, strConstClass, strConstID);

			try
			{
				foreach (ConstantRecord tempLoopVarobjRecord in objCollection)
				{
					objRecord = tempLoopVarobjRecord;

					// A zero StartDate or EndDate counts as open-ended on that side. Both bounds
					// are inclusive to the second, so a record ending 10:00:00 still matches a
					// query at exactly 10:00:00.
					if (DateDiff("s", objRecord.StartDate, dtmDate) >= 0 || UtilityFunctions.IsZeroDate(objRecord.StartDate))
					{
						if (DateDiff("s", dtmDate, objRecord.EndDate) >= 0 || UtilityFunctions.IsZeroDate(objRecord.EndDate))
						{
							// The first record in collection order that covers the date wins;
							// overlapping records after it are never returned.
							return objRecord;
						}
					}
				}
				objRecord = null;
			}
			catch (Exception err)
			{
				VB6Helpers.SetError(err);
			}

			// Reached when no record covers the date, or when enumeration throws; callers get null
			// either way.
			return null;
		}

		// Returns a Collection of Cedar ConstantRecords that encapsulates the current cache's version 
		// of the constant record.
		public Collection6 GetConstantRecords(string strSiteID, string strConstClass, string strConstID)
		{
			return GetCollection(strSiteID, strConstClass, strConstID);
		}

		public bool IsDirty(string strSiteID, string strConstClass, string strConstID)
		{
			// 'Returns True if there are changes to Constants that need to be saved.
			return GetDirtyCollection(strSiteID, strConstClass, strConstID, false) != null;
		}

		private void Class_Terminate_VB6()
		{
			Teardown();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(Boolean disposing)
		{
			Class_Terminate_VB6();
		}
	}

}
