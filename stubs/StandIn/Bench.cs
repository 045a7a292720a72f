// Stand-in bench: what the devices of a real test station would measure or answer.
// Every answer comes from bench.txt (one "DEVICE.KEY = value" line each, next to the running
// executable); the devices keep what the code writes and read it back. A key may carry
// conditions on the device's kept state after " @ " ("SA.:CALC:MARK1:Y? @ :FREQ:CENT=2000 = -60"):
// the first entry whose conditions all hold wins, then the entry without conditions. A condition
// "DEVICE.SETTING=VALUE" checks what another device keeps (what a source sends to an analyzer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace StandIn
{
    public class BenchKeyMissingException : Exception
    {
        public BenchKeyMissingException(string key)
            : base("bench.txt has no entry for " + key) { }
    }

    public static class Bench
    {
        class Entry
        {
            public string Key;
            public List<KeyValuePair<string, string>> Conditions = new List<KeyValuePair<string, string>>();
            public string Value;
        }

        static readonly object sLock = new object();
        static List<Entry> sEntries;
        static readonly List<Entry> sOverrides = new List<Entry>();

        /// <summary>The bench file: bench.txt next to the running executable.</summary>
        public static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bench.txt"); }
        }

        static List<Entry> Entries
        {
            get
            {
                if (sEntries == null) sEntries = Load(FilePath);
                return sEntries;
            }
        }

        static List<Entry> Load(string path)
        {
            var list = new List<Entry>();
            if (!File.Exists(path)) throw new FileNotFoundException("The bench file is missing", path);
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int eq = line.IndexOf(" = ", StringComparison.Ordinal);
                if (eq < 0) throw new FormatException("bench.txt line without ' = ': " + line);
                list.Add(Parse(line.Substring(0, eq), line.Substring(eq + 3)));
            }
            return list;
        }

        static Entry Parse(string key, string value)
        {
            var e = new Entry { Value = value.Trim() };
            int at = key.IndexOf(" @ ", StringComparison.Ordinal);
            if (at >= 0)
            {
                foreach (string cond in key.Substring(at + 3).Split(new[] { " & " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int ceq = cond.IndexOf('=');
                    if (ceq < 0) throw new FormatException("bench.txt condition without '=': " + cond);
                    e.Conditions.Add(new KeyValuePair<string, string>(cond.Substring(0, ceq).Trim(), cond.Substring(ceq + 1).Trim()));
                }
                key = key.Substring(0, at);
            }
            e.Key = key.Trim();
            return e;
        }

        /// <summary>Sets a bench value for this process, ahead of the file (a test's own call).</summary>
        public static void Set(string key, string value)
        {
            lock (sLock)
            {
                Entry e = Parse(key, value);
                sOverrides.RemoveAll(o => o.Key == e.Key && SameConditions(o, e));
                sOverrides.Insert(0, e);
            }
        }

        /// <summary>Drops the values set by Set, reads the file again and clears what the devices keep.</summary>
        public static void Reset()
        {
            lock (sLock)
            {
                sOverrides.Clear();
                sEntries = null;
            }
            BenchDevice.ClearAll();
        }

        static bool SameConditions(Entry a, Entry b)
        {
            return a.Conditions.Count == b.Conditions.Count
                && a.Conditions.All(c => b.Conditions.Any(d => d.Key == c.Key && d.Value == c.Value));
        }

        /// <summary>True when the bench has an entry for the key (with no conditions or holding ones).</summary>
        public static bool Has(string key, IDictionary<string, string> state = null)
        {
            string v;
            return TryGet(key, state, out v);
        }

        public static bool TryGet(string key, IDictionary<string, string> state, out string value)
        {
            lock (sLock)
            {
                foreach (var list in new[] { sOverrides, Entries })
                {
                    Entry best = null;
                    foreach (Entry e in list)
                    {
                        if (e.Key != key) continue;
                        if (e.Conditions.Count == 0) { if (best == null) best = e; continue; }
                        if (state != null && e.Conditions.All(c => Holds(state, c.Key, c.Value))) { best = e; break; }
                    }
                    if (best != null) { value = best.Value; return true; }
                }
            }
            value = null;
            return false;
        }

        /// <summary>The value for the key; a key the bench lacks is an error that names it.</summary>
        public static string Get(string key, IDictionary<string, string> state = null)
        {
            string v;
            if (!TryGet(key, state, out v)) throw new BenchKeyMissingException(key);
            return v;
        }

        public static double GetDouble(string key, IDictionary<string, string> state = null)
        {
            return ParseDouble(Get(key, state), key);
        }

        public static double ParseDouble(string text, string what)
        {
            double d;
            if (!double.TryParse(text.Trim().Trim('"'), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new FormatException(what + ": '" + text + "' is not a number");
            return d;
        }

        static bool Holds(IDictionary<string, string> state, string name, string wanted)
        {
            string have;
            if (!state.TryGetValue(name, out have) && !BenchDevice.TryGetSetting(name, out have)) return false;
            have = have.Trim().Trim('"');
            wanted = wanted.Trim().Trim('"');
            if (string.Equals(have, wanted, StringComparison.OrdinalIgnoreCase)) return true;
            double a, b;
            return double.TryParse(have, NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                && double.TryParse(wanted, NumberStyles.Float, CultureInfo.InvariantCulture, out b)
                && Math.Abs(a - b) <= 1e-9 * Math.Max(1.0, Math.Abs(a));
        }
    }
}
