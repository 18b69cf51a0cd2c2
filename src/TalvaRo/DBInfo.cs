using System;
using System.Collections.Generic;
using System.Data;

namespace TalvaRo
{
    /// <summary>
    /// What csp_GetDBInfo reports about a database: every column of its row, by column name.
    /// </summary>
    public class DBInfo
    {
        private readonly Dictionary<string, object> mdictFields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal void LoadObjectFromCurrentRecord(IDataReader dr)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                mdictFields[dr.GetName(i)] = dr.IsDBNull(i) ? null : dr.GetValue(i);
            }
        }

        public bool IsLoaded
        {
            get { return mdictFields.Count > 0; }
        }

        // Null for a field the row did not have or held as NULL.
        public object this[string strFieldName]
        {
            get { return mdictFields.TryGetValue(strFieldName, out object varValue) ? varValue : null; }
        }
    }
}
