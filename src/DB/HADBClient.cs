/*
 * Keeps an in-memory two-level string table: HADBClient maps an ID to an HADBDataSet, and each
 * HADBDataSet maps keys to values. SetEntry creates the inner set on first use, GetEntry reads
 * through both levels, and the removal methods drop one ID, a matching key/value pair across every
 * set, or everything. Neither class takes a lock.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;


namespace HAUtility.DB
{
    public class HADBDataSet
    {
        private string m_strID;
        protected Dictionary<string, string> m_listDataSets = new Dictionary<string, string>();

        public HADBDataSet(string strID)
        {
            m_strID = strID;
        }

        /// <summary>
        /// Replaces any existing value, so setting "a"="1" and then "a"="2" leaves the single entry
        /// "a"="2" instead of Add throwing on a duplicate key.
        /// </summary>
        public void SetDataSet(string strKey, string strValue)
        {
            if (m_listDataSets.ContainsKey(strKey))
            {
                m_listDataSets.Remove(strKey);
            }

            m_listDataSets.Add(strKey, strValue);
        }

        public bool GetDataSet(string strKey, out string strValue)
        {
            return m_listDataSets.TryGetValue(strKey, out strValue);
        }

        public void RemoveDataSet(string strKey)
        {
            m_listDataSets.Remove(strKey);
        }

        /// <summary>
        /// Removes the key only when its stored value equals strValue by string equality; a key
        /// that holds a different value, or is absent, is left as it is.
        /// </summary>
        public void RemoveDataSet(string strKey, string strValue)
        {
            string tmpValue = null;
            if (GetDataSet(strKey, out tmpValue)) {
                if (tmpValue == strValue) {
                    m_listDataSets.Remove(strKey);
                }
            }
        }

        public void RemoveAllDataSets()
        {
            m_listDataSets.Clear();
        }
    }

    public class HADBClient
    {
        protected Dictionary<string, HADBDataSet> m_listDB = new Dictionary<string, HADBDataSet>();

        public HADBClient()
        {

        }

        public bool ContainsKey(string strID)
        {
            return m_listDB.ContainsKey(strID);
        }

        public void SetEntryInHash(string strID, string strKey, string strValue)
        {
            SetEntry(strID, strKey, strValue);
        }

        /// <summary>
        /// The inner set is created and registered the first time an ID is seen, and then the key
        /// is upserted in it.
        /// </summary>
        public void SetEntry(string strID, string strKey, string strValue)
        {
            HADBDataSet tmpDataSet = null;
            if (!m_listDB.TryGetValue(strID, out tmpDataSet))
            {
                tmpDataSet = new HADBDataSet(strID);
                m_listDB.Add(strID, tmpDataSet);
            }
            tmpDataSet.SetDataSet(strKey, strValue);
        }

        /// <summary>
        /// strValue comes back null whenever either the ID or the key is missing.
        /// </summary>
        public bool GetEntry(string strID, string strKey, out string strValue)
        {
            HADBDataSet tmpDataSet = null;
            strValue = null;
            if (!m_listDB.TryGetValue(strID, out tmpDataSet))
            {
                return false;
            }

            return tmpDataSet.GetDataSet(strKey, out strValue);
        }

        public void RemoveEntry(string strID)
        {
            m_listDB.Remove(strID);
        }

        /// <summary>
        /// Visits every set and removes strKey only where it holds strValue; a set left empty stays
        /// registered under its ID.
        /// </summary>
        public void RemoveEntry(string strKey, string strValue)
        {
            for (int i = m_listDB.Count - 1; i >= 0; i--)
            {
                m_listDB.ElementAt(i).Value.RemoveDataSet(strKey, strValue);
            }
        }

        public void RemoveAllEntry()
        {
            for (int i = m_listDB.Count - 1; i >= 0; i--)
            {
                m_listDB.ElementAt(i).Value.RemoveAllDataSets();
            }
            m_listDB.Clear();
        }
    }
}
