/*
 * Serializable key and value pair of strings, set through the constructor or the public fields.
 */
using System;

namespace Core.Localization
{
    [Serializable]
    public struct LocalizationEntry
    {
        public string Key;
        public string Value;

        public LocalizationEntry(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
