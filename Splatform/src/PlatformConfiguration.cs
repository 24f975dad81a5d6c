/*
 * Stores configuration as case-insensitive string key/value pairs in two parallel lists. Keys are
 * lowercased and kept sorted, so lookups, inserts and removals all go through the binary search in
 * BinarySearchIndex. Typed setters turn their values into invariant-culture strings and hand them
 * to SetString. TryGet methods read the string with TryGetString and parse it, and Get methods
 * wrap TryGet and fall back to the caller's default. The lists are created on the first set, so a
 * default struct reads as empty; once they exist, copies of the struct share the same lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Splatform
{
    /// <summary>
    /// Writing arbitrary configuration data that could come from multiple sources into XML, and then downstream having to parse that XML is slow and unwieldy.
    /// This contains that process - clients tell this object what configuration information to store as key/value strings.
    /// </summary>
    public struct PlatformConfiguration
    {
        /// <summary>
        /// Each key goes in at the index List.BinarySearch returns, so the list stays in that
        /// search's order. m_values[i] holds the value of m_keys[i], and both lists stay null until
        /// the first set.
        /// </summary>
        List<string> m_keys; // Sorted, for faster lookup.
        List<string> m_values;

        public void SetString(string key, string value)
        {
            // Lowercasing makes "Volume" and "VOLUME" address the same entry.
            var keyLower = key.ToLowerInvariant();
            // On a miss, index is the insertion point that keeps m_keys sorted.
            if(BinarySearchIndex(keyLower, out var index))
                m_values[index] = value;
            else
            {
                // A default-constructed struct has null lists; BinarySearchIndex reports index 0
                // for them, which is the right insertion point here.
                if (m_keys == null)
                {
                    m_keys = new List<string>();
                    m_values = new List<string>();
                }

                // Inserting at the same index in both lists keeps each key paired with its value.
                m_keys.Insert(index, keyLower);
                m_values.Insert(index, value);
            }
        }

        public void SetInt(string key, int value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetUInt(string key, uint value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetBool(string key, bool value)
        {
            // Stored as "1" or "0"; TryGetBool treats any nonzero unsigned value as true.
            SetUInt(key, value ? 1U : 0U);
        }

        public void SetUIntArray(string key, uint[] value)
        {
            {
                // Joins elements with commas and no spaces, e.g. {3, 10, 7} becomes "3,10,7", and
                // an empty array becomes "".
                var valueAsString = "";
                for (int idx = 0; idx < value.Length; ++idx)
                {
                    if (idx > 0)
                        valueAsString += ",";
                    valueAsString += value[idx].ToString(CultureInfo.InvariantCulture);
                }

                SetString(key, valueAsString);
            }
        }

        public void UnsetEntry(string key)
        {
            var keyLower = key.ToLowerInvariant();
            // Removing a key that is not present does nothing.
            if (BinarySearchIndex(keyLower, out var index))
            {
                m_keys.RemoveAt(index);
                m_values.RemoveAt(index);
            }
        }

        /// <returns>
        /// <b>True</b> if this object is set to <paramref name="key"/>, even if the stored value is <see langword="null"/>.
        /// </returns>
        public bool ContainsEntry(string key)
        {
            var keyLower = key.ToLowerInvariant();
            return BinarySearchIndex(keyLower, out _);
        }

        public bool TryGetString(string key, out string value)
        {
            var keyLower = key.ToLowerInvariant();
            if(BinarySearchIndex(keyLower, out var index) == false)
            {
                value = null;
                return false;
            }
            // A key may be present with a null value, and this still returns true.
            value = m_values[index];
            return true;
        }

        public bool TryGetInt(string key, out int value)
        {
            if (TryGetString(key, out var stringValue) == false)
            {
                value = 0;
                return false;
            }
            // An unparsable value such as "1.5" or "abc" returns false with value 0, even though
            // the key exists.
            return int.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public bool TryGetUInt(string key, out uint value)
        {
            if (TryGetString(key, out var stringValue) == false)
            {
                value = 0;
                return false;
            }
            return uint.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public bool TryGetBool(string key, out bool value)
        {
            if (TryGetUInt(key, out var intValue) == false)
            {
                value = false;
                return false;
            }
            // "2" reads as true, while "-1" fails the unsigned parse, so the method returns false.
            value = intValue != 0;
            return true;
        }

        public bool TryGetUIntArray(string key, out uint[] value)
        {
            if (TryGetString(key, out var stringValue) == false)
            {
                value = null;
                return false;
            }

            // A stored null is reported as failure, unlike TryGetString.
            if (stringValue == null)
            {
                value = null;
                return false;
            }

            // A stored "" splits into one empty element, which fails to parse, so the method
            // returns false.
            var splitString = stringValue.Split(',');
            value = new uint[splitString.Length];
            for (int idx = 0; idx < splitString.Length; ++idx)
            {
                // NumberStyles.Integer allows surrounding whitespace, so "1, 2" parses; any bad
                // element discards the whole array.
                if(uint.TryParse(splitString[idx], NumberStyles.Integer, CultureInfo.InvariantCulture, out var element) == false)
                {
                    value = null;
                    return false;
                }

                value[idx] = element;
            }

            return true;
        }

        public string GetString(string key, string defaultValue)
        {
            if (TryGetString(key, out var value) == false)
                return defaultValue;
            // If the key exists with a null value, null is returned rather than defaultValue.
            return value;
        }

        public int GetInt(string key, int defaultValue)
        {
            if (TryGetInt(key, out var value) == false)
                return defaultValue;
            return value;
        }

        public uint GetUInt(string key, uint defaultValue)
        {
            if (TryGetUInt(key, out var value) == false)
                return defaultValue;
            return value;
        }

        public bool GetBool(string key, bool defaultValue)
        {
            if (TryGetBool(key, out var value) == false)
                return defaultValue;
            return value;
        }

        public uint[] GetUIntArray(string key, uint[] defaultValue)
        {
            if (TryGetUIntArray(key, out var value) == false)
                return defaultValue;
            return value;
        }

        /// <summary>
        /// Returns true with the match index, or false with the index where the key would be
        /// inserted.
        /// </summary>
        bool BinarySearchIndex(string key, out int index)
        {
            if(m_keys == null)
            {
                index = 0;
                return false;
            }

            // Keys are stored and searched in lowercase.
            var keyLower = key.ToLowerInvariant();
            index = m_keys.BinarySearch(keyLower);
            var foundValidIndex = index >= 0;
            if (foundValidIndex == false)
                index = ~index;
            return foundValidIndex;
        }
    }
}
