// Stand-in for the manufacturing utilities library: the operation log writer and the limit check.
using System;
using System.IO;
using System.Threading;

namespace Agilent.Apa.MfgTools.MfgUtils
{
    /// <summary>How much a log line matters. Every level is written.</summary>
    public enum LogVerbosityEnum
    {
        Always, AlwaysWrite, AppDriverControl, Brief, ClipWarning, COMPACT, Debug, Default, Detail, Detailed,
        DetailedVerification, Diagnostic, Engineering, Error, ExtraVerbose, Full, High, Important, INFORMATION, Level1,
        LogVerbosity_DUT, Low, LOW, Medium, Mid, Minimum, None, Normal, Notification, Operation, OverrideOther,
        PerInstrument, Procedural, Productional, ResultData, Results, SubModule, SUMMARY, SupportLevel1, UI, USER,
        Warnings, Warnings_And_Errors, WriteTextAlways,
    }

    /// <summary>Writes the running operation's log file (opened by the executive around each operation).</summary>
    public static class LoggingUtils
    {
        static readonly object sLock = new object();
        static string sLogFile;

        /// <summary>The log file being written, or null between operations.</summary>
        public static string LogFile { get { return sLogFile; } }

        public static void BeginLog(string path)
        {
            lock (sLock)
            {
                sLogFile = path;
                File.WriteAllText(path, "");
            }
        }

        public static void EndLog()
        {
            lock (sLock) sLogFile = null;
        }

        /// <summary>Appends the text to the operation's log file; between operations, to the console.</summary>
        public static void WriteTextBasedOnVerbosity(LogVerbosityEnum verbosity, string text)
        {
            lock (sLock)
            {
                if (sLogFile != null) File.AppendAllText(sLogFile, text + Environment.NewLine);
                else Console.WriteLine(text);
            }
        }
    }

    public static class MiscUtils
    {
        /// <summary>True when the value lies within both limits, ends included; NaN never does.</summary>
        public static bool CheckLimits(double actualValue, double lowerLimit, double upperLimit)
        {
            return actualValue >= lowerLimit && actualValue <= upperLimit;
        }

        public static void sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
