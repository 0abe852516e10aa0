// Stand-in for the host terminal's API class Util: ini files are read and written for real (UTF-8
// unless told otherwise); instrument data and slicing settings answer what the host side set.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TCoreAPI
{
    public static class Util
    {
        private static readonly ConcurrentDictionary<string, string> instrumentInfo = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> slicedSettings = new ConcurrentDictionary<string, string>();
        private static readonly object fileLock = new object();

        public static List<string> ReadSections(string file)
        {
            lock (fileLock)
                return Load(file, Encoding.UTF8).Select(s => s.Name).ToList();
        }

        /// <summary>The keys of a section, or null when the file has no such section.</summary>
        public static List<string> ReadKeys(string section, string file)
        {
            lock (fileLock)
                return Find(Load(file, Encoding.UTF8), section)?.Entries.Select(e => e.Key).ToList();
        }

        public static string ReadString(string section, string key, string defaultValue, string file)
        {
            return ReadString(section, key, defaultValue, file, "utf-8", 1024);
        }

        /// <summary>The value, cut to fit a buffer of size characters with its terminating null.</summary>
        public static string ReadString(string section, string key, string defaultValue, string file, string encoding, int size)
        {
            string value;
            lock (fileLock)
                value = Find(Load(file, Encoding.GetEncoding(encoding)), section)?.Entries.FirstOrDefault(e => Same(e.Key, key)).Value ?? defaultValue;
            return value.Length < size ? value : value.Substring(0, size - 1);
        }

        /// <summary>A null key removes the whole section, a null value the key.</summary>
        public static void WriteString(string section, string key, string value, string file)
        {
            lock (fileLock)
            {
                List<Section> sections = Load(file, Encoding.UTF8);
                Section found = Find(sections, section);
                if (key == null)
                {
                    sections.Remove(found);
                }
                else
                {
                    if (found == null)
                        sections.Add(found = new Section { Name = section });
                    var entries = found.Entries;
                    int index = entries.FindIndex(e => Same(e.Key, key));
                    if (index >= 0)
                        entries.RemoveAt(index);
                    if (value != null)
                        entries.Insert(index >= 0 ? index : entries.Count, (key, value));
                }

                StringBuilder text = new StringBuilder();
                foreach (Section s in sections)
                {
                    text.Append('[').Append(s.Name).Append("]\r\n");
                    foreach (var e in s.Entries)
                        text.Append(e.Key).Append('=').Append(e.Value).Append("\r\n");
                }
                File.WriteAllText(file, text.ToString(), new UTF8Encoding(false));
            }
        }

        public static string GetSingleInstrumentInfo(string field, string symbol)
        {
            return instrumentInfo.TryGetValue(field + "|" + symbol, out string value) ? value : "";
        }

        /// <summary>The slicing setting of an account and symbol, as "TYPE:n,QTY:n", else "".</summary>
        public static string GetSlicedSetting(string brokerId, string accountId, string symbol)
        {
            return slicedSettings.TryGetValue(brokerId + "-" + accountId + "|" + symbol, out string value) ? value : "";
        }

        // The host side.
        public static void SetInstrumentInfo(string field, string symbol, string value)
        {
            instrumentInfo[field + "|" + symbol] = value;
        }

        public static void SetSlicedSetting(string brokerId, string accountId, string symbol, string value)
        {
            slicedSettings[brokerId + "-" + accountId + "|" + symbol] = value;
        }

        private static List<Section> Load(string file, Encoding encoding)
        {
            List<Section> sections = new List<Section>();
            if (!File.Exists(file))
                return sections;

            foreach (string raw in File.ReadAllLines(file, encoding))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    sections.Add(new Section { Name = line.Substring(1, line.Length - 2).Trim() });
                else if (sections.Count > 0 && equals > 0 && !line.StartsWith(";"))
                    sections[sections.Count - 1].Entries.Add((line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
            }
            return sections;
        }

        private static Section Find(List<Section> sections, string section)
        {
            foreach (Section s in sections)
            {
                if (Same(s.Name, section))
                    return s;
            }
            return null;
        }

        private class Section
        {
            public string Name;
            public List<(string Key, string Value)> Entries = new List<(string Key, string Value)>();
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
