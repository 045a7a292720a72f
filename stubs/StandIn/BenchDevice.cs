// Stand-in for a bench instrument or board on its I/O link: it keeps every setting the code
// writes ("HEADER value") and answers each query ("...?") from bench.txt, else with the value
// last written under that header. Devices are process-wide, one per name, like the hardware.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Agilent.CalTest.Common.Services;

namespace StandIn
{
    [DesignerCategory("Code")]
    public class BenchDevice : Component, IDirectIO
    {
        static readonly Dictionary<string, BenchDevice> sDevices = new Dictionary<string, BenchDevice>(StringComparer.OrdinalIgnoreCase);

        public static BenchDevice Named(string name)
        {
            lock (sDevices)
            {
                BenchDevice d;
                if (!sDevices.TryGetValue(name, out d)) sDevices[name] = d = new BenchDevice(name);
                return d;
            }
        }

        /// <summary>What another device keeps, named "DEVICE.SETTING" in a bench condition.</summary>
        internal static bool TryGetSetting(string deviceAndSetting, out string value)
        {
            value = null;
            int dot = deviceAndSetting.IndexOf('.');
            BenchDevice d;
            lock (sDevices)
                if (dot <= 0 || !sDevices.TryGetValue(deviceAndSetting.Substring(0, dot), out d)) return false;
            lock (d) return d.State.TryGetValue(deviceAndSetting.Substring(dot + 1), out value);
        }

        readonly Queue<string> mAnswers = new Queue<string>();

        BenchDevice(string name) { Name = name; }

        public string Name { get; private set; }

        /// <summary>Settings kept as written, by header (registers and SCPI headers alike).</summary>
        public Dictionary<string, string> State { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Everything written to the device, in order.</summary>
        public List<string> Written { get; } = new List<string>();

        /// <summary>Bytes kept by address (a flash's programmed pages).</summary>
        public Dictionary<long, byte> Memory { get; } = new Dictionary<long, byte>();

        /// <summary>Puts every device back as delivered: no setting kept, nothing programmed (the record of writes stays).</summary>
        public static void ClearAll()
        {
            lock (sDevices)
                foreach (BenchDevice d in sDevices.Values)
                    lock (d)
                    {
                        d.State.Clear();
                        d.Memory.Clear();
                        d.mAnswers.Clear();
                    }
        }

        public void WriteDevice(string command)
        {
            lock (this)
            {
                Written.Add(command);
                var answers = new List<string>();
                foreach (string part in SplitCommands(command))
                {
                    int q = part.IndexOf('?');
                    if (q >= 0) answers.Add(Answer(part));
                    else if (IsReset(part)) State.Clear();
                    else Keep(part);
                }
                // A new query discards a reply that was never read (IEEE 488.2 query interrupted).
                if (answers.Count > 0) { mAnswers.Clear(); mAnswers.Enqueue(string.Join(";", answers)); }
            }
        }

        public void ReadDevice(ref string reply)
        {
            reply = Read();
        }

        public string Read()
        {
            lock (this)
            {
                if (mAnswers.Count == 0) throw new InvalidOperationException(Name + ": read with no query pending");
                return mAnswers.Dequeue();
            }
        }

        /// <summary>Writes a query and reads its answer.</summary>
        public string Query(string query)
        {
            WriteDevice(query);
            return Read();
        }

        /// <summary>*RST and a preset put the device back to its defaults: the kept settings go.</summary>
        static bool IsReset(string command)
        {
            string c = command.Trim().TrimStart(':').ToUpperInvariant();
            return c == "*RST" || c == "SYST:PRES" || c == "SYSTEM:PRESET";
        }

        /// <summary>Keeps a setting: "HEADER value" (or a bare "HEADER").</summary>
        public void Keep(string setting)
        {
            string s = setting.Trim();
            if (s.Length == 0) return;
            int sp = s.IndexOfAny(new[] { ' ', '\t' });
            lock (this)
            {
                if (sp < 0) State[s] = "";
                else State[s.Substring(0, sp)] = s.Substring(sp + 1).Trim();
            }
        }

        /// <summary>Sets one kept value (a register, a switch) by name.</summary>
        public void Keep(string name, object value)
        {
            lock (this) State[name] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The answer to a query or a reading: the bench entry "NAME.query" (conditions checked on
        /// the kept state), then "*.query" for every device, then the value kept under the
        /// queried header.
        /// </summary>
        public string Answer(string query)
        {
            string key = query.Trim();
            string v;
            lock (this)
            {
                if (Bench.TryGet(Name + "." + key, State, out v)) return v;
                if (Bench.TryGet("*." + key, State, out v)) return v;
                if (key.EndsWith("?") && State.TryGetValue(key.Substring(0, key.Length - 1), out v)) return v;
            }
            throw new BenchKeyMissingException(Name + "." + key);
        }

        public double AnswerDouble(string query)
        {
            return Bench.ParseDouble(Answer(query), Name + "." + query);
        }

        static IEnumerable<string> SplitCommands(string command)
        {
            var sb = new StringBuilder();
            bool quoted = false;
            foreach (char c in command)
            {
                if (c == '"') quoted = !quoted;
                if (c == ';' && !quoted)
                {
                    if (sb.ToString().Trim().Length > 0) yield return sb.ToString().Trim();
                    sb.Clear();
                }
                else sb.Append(c);
            }
            if (sb.ToString().Trim().Length > 0) yield return sb.ToString().Trim();
        }
    }
}
