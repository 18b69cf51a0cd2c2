/*
 * Caches lookup records in one dictionary, grouped by site, table and config class, next to
 * "dirty" collections of records that were added or changed but not yet written. Reads go through
 * GetCollection, which loads a group from the config database on a miss. SaveLookupValue3 edits
 * the cached items and registers them in the matching dirty collection. SaveChanges writes a dirty
 * collection through CedarDBConfig, drops it and reloads the group. Setup must run before any
 * other member, and Teardown or Dispose saves every dirty collection.
 */
#pragma warning disable 162
using System;
using System.ComponentModel;
using CodeArchitects.VB6Library;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;

namespace TalvaRo
{
	[VB6ObjectAttribute("TalvaRo.ConfigLookupCache")]
	public class ConfigLookupCache: IDisposable
	{
		/// <summary>
		/// Receives warnings and timing output; each use is guarded by a null check, so the cache
		/// still works without it.
		/// </summary>
		C7mMsgs.IRaiseMsg mirm;

		/// <summary>
		/// Source of lookup records; saving requires it to be a CedarDBConfig.
		/// </summary>
		ICedarDBConfig mobjConfigDB;

		/// <summary>
		/// Holds both the cache and the dirty collections, keyed by GetDictKey, so one
		/// ConfigLookupItem object can sit in both at once.
		/// </summary>
		VB6Dictionary mdicSiteRecordCollections;

		StatisticBuilder mobjStatBuilder_RefreshAllCaches;

		/// <summary>
		/// Calling this again replaces the dictionary, dropping cached records and unsaved changes
		/// without writing them.
		/// </summary>
		internal void Setup(C7mMsgs.IRaiseMsg irm, ICedarDBConfig objConfigDB)
		{
			mirm = irm;
			mobjConfigDB = objConfigDB;
			mdicSiteRecordCollections = new VB6Dictionary();
			mobjStatBuilder_RefreshAllCaches = new StatisticBuilder();
			mobjStatBuilder_RefreshAllCaches.Description = "DBIL-0355:ConfigLookupCache:RefreshAllCaches";
		}

		/// <summary>
		/// Dirty records are saved before the database reference is cleared, because SaveChanges
		/// needs mobjConfigDB; the dictionary itself is left as it is.
		/// </summary>
		internal void Teardown()
		{
			SaveAllDirty();

			mobjConfigDB = null;
			mirm = null;
		}

		/// <summary>
		/// Builds keys such as "S1+3+Alarm+cache" when CStr of the table gives "3"; ParseDictKey
		/// splits on "+" and reads the table back with CInt, so none of the parts may contain "+".
		/// </summary>
		private string GetDictKey(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, bool blnGetDirtyCollection)
		{
			if (blnGetDirtyCollection)
			{
				return strSiteID + "+" + VB6Helpers.CStr(lngTable) + "+" + strConfigClass + "+dirty";
			}
			else
			{
				return strSiteID + "+" + VB6Helpers.CStr(lngTable) + "+" + strConfigClass + "+cache";
			}
		}


		/// <summary>
		/// Same parse, for callers that do not need the dirty flag.
		/// </summary>
		private void ParseDictKey(string strKey, ref string strSiteID, ref ConfigTableEnum lngTable, ref string strConfigClass)
		{
			bool blnIsForDirtyCollection = false;

			ParseDictKey(strKey, ref strSiteID, ref lngTable, ref strConfigClass, ref blnIsForDirtyCollection);
		}

		/// <summary>
		/// Outputs are reset first, so a key with fewer than four parts leaves empty strings,
		/// ConfigTable and false; the failure only raises a warning and is not rethrown.
		/// </summary>
		private void ParseDictKey(string strKey, ref string strSiteID, ref ConfigTableEnum lngTable, ref string strConfigClass, ref bool blnIsForDirtyCollection)
		{
			dynamic vntArray = null;

			try {
				strSiteID = "";
				lngTable = ConfigTableEnum.ConfigTable;
				strConfigClass = "";
				blnIsForDirtyCollection = false;

				vntArray = VB6Helpers.Split(strKey, "+");
				strSiteID = VB6Helpers.CStr(vntArray[0]);
				lngTable = (ConfigTableEnum)VB6Helpers.CInt(vntArray[1]);
				strConfigClass = VB6Helpers.CStr(vntArray[2]);
				blnIsForDirtyCollection = vntArray[3] == "dirty";
			}
			catch (Exception excep) {
				VB6Helpers.SetError(excep);
				if (mirm != null) {
					mirm.RaiseMsg(C7mMsgs.MsgTypeEnum.WarningMsg, "DBIL-0348: Cannot parse key '" + strKey + "'; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
				}
			}
		}

		/// <summary>
		/// On a miss the group is loaded by RefreshCache, which saves pending changes first; if
		/// nothing was stored for the key, a fresh empty collection is returned but not kept, so
		/// the next call tries to load again.
		/// </summary>
		private Collection6 GetCollection(string strSiteID, ConfigTableEnum lngTable, string strConfigClass)
		{
			Collection6 objCollection = null;

			var strKey = GetDictKey(strSiteID, lngTable, strConfigClass, false);
			if (!mdicSiteRecordCollections.Exists(strKey)) {
				RefreshCache(strSiteID, lngTable, strConfigClass);
			}

			try {
				objCollection = (Collection6)mdicSiteRecordCollections[strKey] ?? new Collection6();
			}
			catch (Exception excep) {
				VB6Helpers.SetError(excep);
				VB6Helpers.Err.Clear();
				objCollection = new Collection6();
			}

			return objCollection;
		}

		/// <summary>
		/// Returns null when the group has no dirty entry and creation is not requested; IsDirty
		/// and SaveChanges rely on that null.
		/// </summary>
		private Collection6 GetDirtyCollection(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, bool blnCreateCollectionIfDoesntExist)
		{
			Collection6 objCollection = null;

			var strKey = GetDictKey(strSiteID, lngTable, strConfigClass, true);
			if (!mdicSiteRecordCollections.Exists(strKey)) {
				if (!blnCreateCollectionIfDoesntExist) {
					return null;
				}

				// else
				objCollection = new Collection6();
				mdicSiteRecordCollections.Add(strKey, objCollection);
			}

			return (Collection6)mdicSiteRecordCollections[strKey];
		}

		[VB6Annotation(GeneratedOverload = true)]
		public void ClearCache(string strSiteID, ConfigTableEnum lngTable, string strConfigClass)
		{
			ClearCache(strSiteID, lngTable, strConfigClass, true);
		}

		/// <summary>
		/// Only the cache entry is removed; without saving first, any dirty collection for the
		/// group stays and can still be saved later.
		/// </summary>
		[VB6Annotation(ParamDefaultValues = new object[] { null, null, null, true })]
		public void ClearCache(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, bool blnSaveChangesFirst)
		{
			var strKey = "";

			if (blnSaveChangesFirst) {
				SaveChanges(strSiteID, lngTable, strConfigClass);
			}

			strKey = GetDictKey(strSiteID, lngTable, strConfigClass, false);
			if (mdicSiteRecordCollections.Exists(strKey)) {
				mdicSiteRecordCollections.Remove(strKey);
				return;
			}
		}

		[VB6Annotation(GeneratedOverload = true)]
		public void RefreshAllCaches() {
			RefreshAllCaches(true);
		}

		/// <summary>
		/// Go through the caches and refresh all so that they are up-to-date.
		/// </summary>
		/// <param name="blnSaveChangesFirst">Shall the changes be saved before reloading the cache?</param>
		[VB6Annotation(ParamDefaultValues = new object[] { true })]
		public void RefreshAllCaches(bool blnSaveChangesFirst) {

			// notes: you cannot use Erase on a module level array (like mdicSiteRecordCollections.Keys) so, save the keys value in another array
			// see http://support.microsoft.com/kb/mar01-q177440

			dynamic arrKeys = (object[])mdicSiteRecordCollections.Keys();
			int i = 0;
			var strKeyCurrent = "";
			string strSiteID = "";
			ConfigTableEnum lngTable = ConfigTableEnum.ConfigTable;
			string strConfigClass = "";
			bool blnIsForDirtyCollection = false;

			// With no keys the method returns before timing starts, so no statistic is reported.
			if (!(arrKeys != null && VB6Helpers.IsArray(arrKeys))) {
				return;
			}

			mobjStatBuilder_RefreshAllCaches.StartTiming(null);

			for (i = VB6Helpers.LBound(arrKeys); i <= VB6Helpers.UBound(arrKeys); i++) {
				strKeyCurrent = VB6Helpers.CStr(arrKeys[i]);
				ParseDictKey(strKeyCurrent, ref strSiteID, ref lngTable, ref strConfigClass, ref blnIsForDirtyCollection);

				// Dirty keys are skipped; refreshing the matching cache key already saves or
				// discards them.
				if (!blnIsForDirtyCollection) {
					RefreshCache(strSiteID, lngTable, strConfigClass, blnSaveChangesFirst);
				}
			}

			// The elapsed time is reported through mirm.
			mobjStatBuilder_RefreshAllCaches.StopTiming(mirm);
		}

		[VB6Annotation(GeneratedOverload = true)]
		public void RefreshCache(string strSiteID, ConfigTableEnum lngTable, string strConfigClass) {
			RefreshCache(strSiteID, lngTable, strConfigClass, true);
		}

		/// <summary>
		/// With saving, pending changes are written first; without it, the group's dirty records
		/// are thrown away. The cache entry is then reloaded, and a null result from the database
		/// leaves no entry, so GetCollection serves an empty collection.
		/// </summary>
		[VB6Annotation(ParamDefaultValues = new object[] { null, null, null, true })]
		public void RefreshCache(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, bool blnSaveChangesFirst)
		{
			Collection6 objCollection = null;

			var strKey = "";

			if (blnSaveChangesFirst)
			{
				SaveChanges(strSiteID, lngTable, strConfigClass);
			}
			else
			{
				strKey = GetDictKey(strSiteID, lngTable, strConfigClass, true);
				if (mdicSiteRecordCollections.Exists(strKey))
				{
					mdicSiteRecordCollections.Remove(strKey);
				}
				strKey = "";
			}

			strKey = GetDictKey(strSiteID, lngTable, strConfigClass, false);
			if (mdicSiteRecordCollections.Exists(strKey))
			{
				mdicSiteRecordCollections.Remove(strKey);
			}

			// Passes an empty item name, which asks for every record in the group.
			objCollection = mobjConfigDB.GetLookupRecords(strSiteID, lngTable, strConfigClass, "");

			if (objCollection != null)
				mdicSiteRecordCollections.Add(strKey, objCollection);
		}

		[VB6Annotation(GeneratedOverload = true)]
		public ConfigLookupItem GetLookupRecord(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName) {
			return GetLookupRecord(strSiteID, lngTable, strConfigClass, strItemName, "");
		}

		/// <summary>
		/// An unknown item name gives a new item carrying strDefaultValue; that item is not added
		/// to the cache or the dirty collection.
		/// </summary>
		[VB6Annotation(ParamDefaultValues = new object[] { null, null, null, null, "" })]
		public ConfigLookupItem GetLookupRecord(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName, string strDefaultValue)
		{
			Collection6 colRecords = null;

			ConfigLookupItem objLookupItem = null;

			colRecords = GetCollection(strSiteID, lngTable, strConfigClass);

			if (colRecords.Contains(strItemName))
			{
				objLookupItem = (ConfigLookupItem)colRecords[strItemName];
			}
			else
			{
                objLookupItem = new ConfigLookupItem();
                objLookupItem.SiteID = strSiteID;
				objLookupItem.ItemName = strItemName;
				objLookupItem.ItemValue = strDefaultValue;
			}

			return objLookupItem;
		}

		[VB6Annotation(GeneratedOverload = true)]
		public Collection6 GetLookupRecords(string strSiteID, ConfigTableEnum lngTable, string strConfigClass) {
			return GetLookupRecords(strSiteID, lngTable, strConfigClass, "");
		}

		/// <summary>
		/// With an empty name the stored cache collection is returned, so changes to it alter the
		/// cache; with a name, a new collection holds at most that one item.
		/// </summary>
		[VB6Annotation(ParamDefaultValues = new object[] { null, null, null, "" })]
		public Collection6 GetLookupRecords(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName)
		{
			Collection6 colRecords = new Collection6();
			ConfigLookupItem objLookupItem = null;

			if (VB6Helpers.Len(strItemName) == 0)
			{
				colRecords = GetCollection(strSiteID, lngTable, strConfigClass);
				return colRecords;
			}
			else
			{
				objLookupItem = null;
				// A missing item makes the indexer fail; the error is swallowed and the result
				// stays empty.
				try
				{
					objLookupItem = (ConfigLookupItem)GetCollection(strSiteID, lngTable, strConfigClass)[strItemName];
				}
				catch (Exception excep)
				{
					VB6Helpers.SetError(excep);
				}

				VB6Helpers.Err.Clear();
				if (objLookupItem != null)
				{
					colRecords.Add(objLookupItem, objLookupItem.ItemName, null, null);
				}

                return colRecords;
            }
		}

		/// <summary>
		/// New items go into both the cache and the dirty collection. For an existing item, the
		/// value is replaced only when it differs by binary comparison and either the stored value
		/// is empty or overwriting is allowed: with stored "5", new "7" and no overwrite it stays
		/// "5", while stored "" becomes "7".
		/// </summary>
		public void SaveLookupValue3(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName, string strItemValue, string strItemDescription, bool blnOverwriteExistingValue, bool blnMustPropagateToOtherDas)
		{
			Collection6 colRecords;
			ConfigLookupItem objLookupItem;
			Collection6 colDirtyRecords = null;

			var blnChanged = false;

			objLookupItem = null;

			colRecords = GetCollection(strSiteID, lngTable, strConfigClass);

			// A new item is put in both the cache and the dirty collection.
			// blnOverwriteExistingValue is not used on this path.
			var blnInsertNewRecord = !colRecords.Contains(strItemName);

			if (!blnInsertNewRecord)
			{
				objLookupItem = (ConfigLookupItem)colRecords[strItemName];
			}

			if (blnInsertNewRecord)
			{
				objLookupItem = new ConfigLookupItem();
                objLookupItem.SiteID = strSiteID;
				objLookupItem.ItemName = strItemName;
				objLookupItem.ItemValue = strItemValue;
                objLookupItem.ItemDescription = strItemDescription;
				if (blnMustPropagateToOtherDas)
					objLookupItem.SetMustPropagateToOtherDas();
                colRecords.Add(objLookupItem, strItemName, null, null);
				colDirtyRecords = GetDirtyCollection(strSiteID, lngTable, strConfigClass, true);
				colDirtyRecords.Add(objLookupItem, strItemName, null, null);
			}
			else
			{
				if ((VB6Helpers.StrComp(strItemValue, objLookupItem.ItemValue, CompareMethod.Binary) != 0) && (VB6Helpers.Len(objLookupItem.ItemValue) == 0 | blnOverwriteExistingValue))
				{
					objLookupItem.ItemValue = strItemValue;
					blnChanged = true;
				}

				// A non-empty description replaces the stored one whenever they differ; an empty
				// description never clears it.
				if (VB6Helpers.Len(strItemDescription) != 0)
				{
                    if ((VB6Helpers.Len(objLookupItem.ItemDescription) == 0) || (VB6Helpers.StrComp(strItemDescription, objLookupItem.ItemDescription, CompareMethod.Binary) != 0))
					{
                        objLookupItem.ItemDescription = strItemDescription;
						blnChanged = true;
					}
				}

				if (blnChanged)
				{
					if (blnMustPropagateToOtherDas)
					{
                        objLookupItem.SetMustPropagateToOtherDas();
					}

					colDirtyRecords = GetDirtyCollection(strSiteID, lngTable, strConfigClass, true);

					// The item may already be in the dirty collection under this name, so a
					// failing Add is ignored; the same object is already there with its new
					// values.
					try
					{
						colDirtyRecords.Add(objLookupItem, strItemName, null, null);
					}
					catch (Exception excep)
					{
						VB6Helpers.SetError(excep);
					}
					VB6Helpers.Err.Clear();
				}
			}
		}

		/// <summary>
		/// True as soon as a dirty collection exists, even an empty one.
		/// </summary>
		public bool IsDirty(string strSiteID, ConfigTableEnum lngTable, string strConfigClass)
		{
			return GetDirtyCollection(strSiteID, lngTable, strConfigClass, false) != null;
		}

		/// <summary>
		/// Returns true when nothing is pending. A database that is not a CedarDBConfig returns
		/// false and keeps the dirty records.
		/// </summary>
		public bool SaveChanges(string strSiteID, ConfigTableEnum lngTable, string strConfigClass)
		{
			// Exchange success boolean to default
			var blnSuccess = true;

			Collection6 colDirtyRecords = GetDirtyCollection(strSiteID, lngTable, strConfigClass, false);

			// check if collection isn't created yet, which means there isn't yet any added or modified lookup record
            if (colDirtyRecords is null) {
                return true;
            }

            if (colDirtyRecords.Count == 0)
			{
				// if there is nothing dirty, just return and indicate success
				return true;
			}

			if (!(mobjConfigDB is CedarDBConfig))
			{
				if (mirm != null)
				{
					mirm.RaiseMsg(C7mMsgs.MsgTypeEnum.WarningMsg, "DBIL-0823: Cannot save lookup record changes; type not CedarDBConfig");
				}
				return false;
			}

			CedarDBConfig objCedarDB = (CedarDBConfig)mobjConfigDB;

			// The final false argument is passed through unchanged to the save routine.
			blnSuccess = blnSuccess & objCedarDB.SaveUserConfigLookupItemsCore(strSiteID, lngTable, strConfigClass, colDirtyRecords, false);

			var strKey = GetDictKey(strSiteID, lngTable, strConfigClass, true);

			// The dirty entry is dropped whatever the save result. The reload passes false so it
			// neither saves again nor recurses back into this method.
			mdicSiteRecordCollections.Remove(strKey);
			RefreshCache(strSiteID, lngTable, strConfigClass, false);

			return blnSuccess;
		}

		private void SaveAllDirty()
		{
			dynamic arrKeys = null;
			var lngIndex = 0;
			var strKeyCurrent = "";
			string strSiteID = "";
			ConfigTableEnum lngTable = ConfigTableEnum.ConfigTable;
			string strConfigClass = "";
			bool blnIsForDirtyCollection = false;

			try
			{
				// A snapshot of the keys is needed because SaveChanges removes and re-adds
				// entries; any failure ends the loop and is reported as a warning.
				arrKeys = (object[])mdicSiteRecordCollections.Keys();

				if (!(arrKeys != null && VB6Helpers.IsArray(arrKeys)))
				{
					return;
				}

                for (lngIndex = VB6Helpers.LBound(arrKeys); lngIndex <= VB6Helpers.UBound(arrKeys); lngIndex++) {
                    strKeyCurrent = VB6Helpers.CStr(arrKeys[lngIndex]);

					ParseDictKey(strKeyCurrent, ref strSiteID, ref lngTable, ref strConfigClass, ref blnIsForDirtyCollection);
					if (blnIsForDirtyCollection)
					{
						SaveChanges(strSiteID, lngTable, strConfigClass);
					}
				}
			}
			catch (Exception excep)
			{
				VB6Helpers.SetError(excep);
				if (mirm != null)
				{
					mirm.RaiseMsg(C7mMsgs.MsgTypeEnum.WarningMsg, "DBIL-0347: Cannot save changes to Lookup records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
				}
			}
		}

		/// <summary>
		/// Runs Teardown, which saves all dirty collections.
		/// </summary>
		private void Class_Terminate_VB6()
		{
			Teardown();
		}

        /// <summary>
        /// Fields stay null until Setup is called.
        /// </summary>
        protected internal ConfigLookupCache()
        { }

        // Default Dispose Pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Teardown runs on every call, whatever the value of disposing, so a second Dispose saves
        /// again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Class_Terminate_VB6();
        }
    }
}
