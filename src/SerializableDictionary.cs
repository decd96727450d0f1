/*
 * Dictionary that Unity can serialize. Before serialization it copies its entries into parallel
 * key and value lists, and after deserialization it rebuilds itself from those lists and empties
 * them again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    [Serializable]
    public class SerializableDictionary<K,V> : Dictionary<K,V>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<K> m_Keys = new List<K>();
        [SerializeField] private List<V> m_Values = new List<V>();

        #region ISerializationCallbackReceiver Implementation

        public void OnBeforeSerialize()
        {
            // Clear our temporary lists
            m_Keys.Clear();
            m_Values.Clear();

            // Fill lists from dictionary
            foreach (KeyValuePair<K, V> kvp in this)
            {
                m_Keys.Add(kvp.Key);
                m_Values.Add(kvp.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            // Clear dictionary before repopulating
            Clear();

            for (int i = 0; i < m_Keys.Count; i++)
            {
                // Add throws on a duplicate key, and indexing m_Values throws if that list is
                // shorter than m_Keys.
                Add(m_Keys[i], m_Values[i]);
            }

            // Clear temp lists
            m_Keys.Clear();
            m_Values.Clear();
        }

        #endregion
    }
}
