using System.Collections.Generic;

namespace PlatformerStarter
{
    /// <summary>
    /// In-memory store of named values that outlives a level change: the player's health, armor
    /// and lives, the carried-over level time and each inventory slot. Values are kept as the
    /// strings their callers write (a float's or int's ToString()), and read back as numbers.
    /// </summary>
    public class PersistenceManager
    {
        #region Private Members

        private Dictionary<string, string> _values = new Dictionary<string, string>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the value under the key, replacing any earlier value.
        /// </summary>
        public void SetStringValue(string key, string value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// Reads the value as a float. A missing key, or a value that is not a number, reads as 0.
        /// Values are parsed in the current culture, the one ToString() wrote them in.
        /// </summary>
        public float GetFloatValue(string key)
        {
            string value;
            float result;
            if (_values.TryGetValue(key, out value) && float.TryParse(value, out result))
                return result;
            return 0f;
        }

        /// <summary>
        /// Reads the value as a whole number. A value written from a float, such as "3.5", is read
        /// as a float and truncated to 3; a missing key reads as 0.
        /// </summary>
        public int GetIntValue(string key)
        {
            return (int)GetFloatValue(key);
        }

        /// <summary>
        /// True when nothing has been stored since the start or the last ClearAllValues.
        /// </summary>
        public bool IsManagerEmpty()
        {
            return _values.Count == 0;
        }

        /// <summary>
        /// Forgets every stored value, so the next level starts from its own values.
        /// </summary>
        public void ClearAllValues()
        {
            _values.Clear();
        }

        #endregion
    }
}
