/*
 * Supplies lower and upper test limits for pretest operations from an XML limits file kept next to
 * the entry assembly. The constructor points a process-wide singleton at that file and at the DUT
 * driver, then loads it. Loading parses test and cond elements into two string tables keyed
 * "test:condition". While doing so it may query the DUT for firmware revision, model, board data
 * and options to decide which nested conditions apply. GetLimits maps an operation and its first
 * condition value to such a key and returns NaN for both limits when no entry exists.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.WrapperServices
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using System.Reflection;
    using System.ComponentModel;
    using System.Xml;
    using System.Xml.XPath;
    using System.Collections;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.TMDeveloper.ComponentModel.Services;
    using Agilent.TMDeveloper.ComponentModel.Services.Runtime;
    using Agilent.CalTest.Common.Services;
    using Agilent.CalTest.Modules.M9430xPretest.Measurements;
    using Agilent.CalTest.Common.Algorithms;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.Etms.Drivers;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers;
    using Agilent.Etms.DutDrivers.MBO;
    using Agilent.Apa.MfgTools.MfgUtils;
    [DesignerCategory("Code")]
    class M9430xDatapointService: Agilent.CalTest.ModuleCommon.DatapointService
    {
        /// <summary>
        /// Filename and Instrument are static and must be set before the singleton is first
        /// created, because its constructor reads the file at once. A later service instance reuses
        /// the same singleton, but loadLimits rereads the file with the new settings.
        /// </summary>
        public M9430xDatapointService(IConfigurationService configurationService, IM9430xDutDriver dut)
        {
            SelfTestLimit.Filename = new FileInfo(Assembly.GetEntryAssembly().Location).DirectoryName + "\\" + SELFTEST_XML_LIMITS;
            SelfTestLimit.Instrument = dut;
            m_limit = SelfTestLimit.getSelfTestLimit();
            m_limit.loadLimits();
        }

        public override void GetLimits(object operation, Dictionary<string, object> conditions, out double lowerLimit, out double upperLimit)
        {          
            // The operation must be an M9430xPretestBase, otherwise the cast throws.
            int testNumber = ((M9430xPretestBase)operation).OperationNumber;

            // convert physics dimensions into arrays for index access

            object[] conditionValues = new object[conditions.Count];
            // Only the first value in the dictionary's enumeration order is used, and it must be a
            // boxed int; an empty dictionary throws an IndexOutOfRangeException. For test 701 with
            // condition 3 the key is "701:3".
            conditions.Values.CopyTo(conditionValues, 0);
            int conditionNumber = (int)conditionValues[0];
            bool limitfound = m_limit.limitExists(((M9430xPretestBase)operation).OperationNumber, conditionNumber);
            if (limitfound)
            {
                lowerLimit = m_limit.getLowerLimit(testNumber, conditionNumber);
                upperLimit = m_limit.getUpperLimit(testNumber, conditionNumber);
            }
            else
            {
                // NaN for both limits marks a test and condition pair with no entry in the file.
                lowerLimit = double.NaN;
                upperLimit = double.NaN;
            }
        }


        #region SelfTestLimit nested class

        /// <summary>
        /// Process-wide singleton holding the parsed limits as strings, converted to doubles on
        /// lookup; the static Filename and Instrument setters configure it before use.
        /// </summary>
        private class SelfTestLimit
        {
            private static string s_filename;
            private Hashtable m_lowerLimit = new Hashtable();
            private Hashtable m_upperLimit = new Hashtable();
            private byte[] m_xmlString;
            private static IM9430xDutDriver s_instrument;
            private string m_limitRev;
            private SelfTestLimit()
            {
                try
                {
                    // A missing or unreadable file, or a null file name, leaves a single zero
                    // byte, which cannot parse as XML and so later yields empty tables.
                    m_xmlString = File.ReadAllBytes(s_filename);
                }
                catch
                {
                    m_xmlString = new byte[1];
                }
            }
            private static SelfTestLimit theSelfTestLimit;
            //Returns the singleton object
            public static SelfTestLimit getSelfTestLimit()
            {
                if (theSelfTestLimit == null)
                {
                    theSelfTestLimit = new SelfTestLimit();
                }
                return theSelfTestLimit;
            }
            public static string Filename
            {
                set
                {
                    s_filename = value;
                }
            }
            public static IM9430xDutDriver Instrument
            {
                set
                {
                    s_instrument = value;
                }
            }
            public string XmlLimits
            {
                get
                {
                    // Decodes as ASCII, so any byte above 127 comes back as '?'.
                    return (Encoding.ASCII.GetString(m_xmlString, 0, m_xmlString.Length));
                }
                set
                {
                    m_xmlString = Encoding.ASCII.GetBytes(value);
                }
            }
            public string LimitRevision
            {
                get
                {
                    return m_limitRev;
                }
            }
            //Loads the upper and lower limits from an XML file.
            public void loadLimits()
            {
                // Throws only when Filename was never set; a missing file instead falls back to
                // one zero byte, as in the constructor.
                if ((s_filename == null))
                {
                    throw new Exception("Limits filename not set in class SelfTestLimit");
                }
                try
                {
                    m_xmlString = File.ReadAllBytes(s_filename);
                }
                catch
                {
                    m_xmlString = new byte[1];
                }
                // Reads the file again each time, so the tables pick up on-disk changes. Existing
                // keys are removed before the tables are filled again.
                m_lowerLimit.Clear();
                m_upperLimit.Clear();
                readXmlLimitString();
            }
            //Gets upper and lower limits from XML string, and overwrite current limits.
            public void updateLimits(string xmlString)
            {
                // The tables are not cleared here, so keys absent from the new string keep their
                // previous values unless parsing fails. The new string is then written over the
                // limits file.
                m_xmlString = Encoding.ASCII.GetBytes(xmlString);
                readXmlLimitString();
                saveLimits();
            }
            //Stores the current upper and lower limits into an XML file.
            public void saveLimits()
            {
                if ((s_filename == null))
                {
                    throw new Exception("Limits filename not set in class SelfTestLimit");
                }
                File.WriteAllBytes(s_filename, m_xmlString);
            }
            private void readXmlLimitString()
            {
                MemoryStream mem = new MemoryStream(m_xmlString);
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading fetches no external DTDs or entities.
                xmlDoc.XmlResolver = null;
                string testNumber;
                try
                {
                    xmlDoc.Load(mem);
                    // The root needs a rev attribute, and each direct test child needs a num
                    // attribute. Any exception while parsing, including one from a condition check
                    // against the instrument, sets the revision to "Invalid Limits" and empties
                    // both tables, even if some entries were already filled.
                    m_limitRev = xmlDoc.DocumentElement.Attributes["rev"].Value;
                    foreach (XmlNode node in xmlDoc.DocumentElement.SelectNodes("test"))
                    {
                        testNumber = node.Attributes["num"].Value;
                        getConditions(node, testNumber);
                    }
                }
                catch (System.Exception ex)
                {
                    string errString;
                    errString = "An error occurred while reading the XML limit string.\n";
                    errString += ex.Message;
                    m_limitRev = "Invalid Limits";
                    m_lowerLimit.Clear();
                    m_upperLimit.Clear();
                }
            }

            //Gets Condition Measurements
            private void getConditions(XmlNode node, string testNumbers)
            {           
                string conditionNum;
                // num may list several tests separated by commas, and only the part of each entry
                // before '|' forms the key; e.g. num="101|x,102" with a cond num of 4 fills keys
                // "101:4" and "102:4".
                string[] testNumbersArray = testNumbers.Split(',');
                foreach (string testNumber in testNumbersArray)
                {
                    foreach (XmlNode conditionNode in node.ChildNodes)
                    {
                        switch (conditionNode.Name)
                        {
                            case "cond":
                                conditionNum = conditionNode.Attributes["num"].Value;
                                // Every cond needs num, l and h attributes. A later cond with the
                                // same key overwrites an earlier one, so order in the file decides
                                // which limits win.
                                m_lowerLimit[testNumber.Split('|')[0] + ":" + conditionNum] = conditionNode.Attributes["l"].Value;
                                m_upperLimit[testNumber.Split('|')[0] + ":" + conditionNum] = conditionNode.Attributes["h"].Value;                            
                                break;                      
                            case "fw":
                                // Compares the instrument firmware revision with the fw element's
                                // rev as three dot-separated integers, treating a missing or
                                // non-numeric part as 0; nested children apply only when the
                                // firmware is at least that revision. E.g. firmware 2.1 against
                                // rev 2.0.5 gives [2,1,0] versus [2,0,5] and is accepted on the
                                // second part.
                                int[] current = new int[3];
                                int[] limit = new int[3];
                                for (int x = 0; x < 3; x++)
                                {
                                    try
                                    {
                                        current[x] = Convert.ToInt32(s_instrument.FWRev.Split('.')[x]);
                                    }
                                    catch
                                    {
                                        current[x] = 0;
                                    }
                                    try
                                    {
                                        limit[x] = Convert.ToInt32(conditionNode.Attributes["rev"].Value.Split('.')[x]);
                                    }
                                    catch
                                    {
                                        limit[x] = 0;
                                    }
                                }
                                if (current[0] > limit[0]) getConditions(conditionNode, testNumber);
                                else if ((current[0] == limit[0]) && (current[1] > limit[1])) getConditions(conditionNode, testNumber);
                                else if ((current[0] == limit[0]) && (current[1] == limit[1]) && (current[2] >= limit[2])) getConditions(conditionNode, testNumber);
                                break;
                            case "model":
                                // Nested children apply only when the name attribute exactly
                                // equals the instrument's model number.
                                if (conditionNode.Attributes["name"].Value == s_instrument.ModelNumber)
                                {
                                    getConditions(conditionNode, testNumber);
                                }
                                break;
                            case "board":
                                bool Approved = true;
                                string boardName = conditionNode.Attributes["name"].Value;
                                XmlAttribute hwID = conditionNode.Attributes["hwid"];
                                XmlAttribute rev = conditionNode.Attributes["rev"];
                                // Asks the instrument for the named board's data, strips
                                // surrounding quotes and splits the reply on commas. An empty
                                // reply exits the switch without reading the nested children.
                                s_instrument.WriteDevice("serv:prod:card:data? \"" + boardName + "\"");
                                string strRetVal = s_instrument.ReadDevice();
                                strRetVal = strRetVal.Trim('"');
                                if (strRetVal == "")
                                {
                                    Approved = false;
                                    break;
                                }
                                string[] data = strRetVal.Split(',');
                                if (hwID != null)
                                {
                                    // Both checks are minimums: field 0 below hwid, or the first
                                    // character of field 4 ordering below rev's first character
                                    // (e.g. 'A' below 'B'), skips the nested children. A missing
                                    // attribute skips its check.
                                    if (Convert.ToUInt32(data[0]) < Convert.ToUInt32(hwID.Value))
                                        Approved = false;
                                }
                                if (rev != null)
                                {
                                    if (data[4][0] < rev.Value[0])
                                        Approved = false;
                                }
                                if (Approved) getConditions(conditionNode, testNumber);
                                break;
                            // Nested children apply only when the instrument reports the named
                            // option as present.
                            case "option":
                                //By: name
                                if (s_instrument.OptionPresent(conditionNode.Attributes["name"].Value))
                                {
                                    getConditions(conditionNode, testNumber);
                                }
                                break;

                        }
                    }
                }
            }

            //Returns a boolean indicating if a specific condition exists
            public bool limitExists(int testNumber, int conditionNumber)
            {
                // Only the lower table is checked; after a successful parse, cond entries always
                // exist in both tables together.
                return m_lowerLimit.ContainsKey(testNumber + ":" + conditionNumber);
            }

            /// <summary>
            /// Stored strings are parsed with the invariant culture, so "-1.5" reads as -1.5 under
            /// any machine locale. A missing key gives NaN, and a malformed value throws a
            /// FormatException.
            /// </summary>
            public double getLowerLimit(int testNumber, int conditionNumber)
            {
                string tagName = testNumber.ToString() + ":" + conditionNumber.ToString();
                if (m_lowerLimit.ContainsKey(tagName))
                {
                    return Convert.ToDouble(m_lowerLimit[tagName], CultureInfo.InvariantCulture);
                }
                else
                {
                    return double.NaN;
                }
            }

            /// <summary>
            /// Mirrors getLowerLimit against the upper table.
            /// </summary>
            public double getUpperLimit(int testNumber, int conditionNumber)
            {
                string tagName = testNumber.ToString() + ":" + conditionNumber.ToString();
                if (m_upperLimit.ContainsKey(tagName))
                {
                    return Convert.ToDouble(m_upperLimit[tagName], CultureInfo.InvariantCulture);
                }
                else
                {
                    return double.NaN;
                }
            }
        }

        #endregion SelfTestLimit nested class

        #region class fields

        /// <summary>
        /// Looked for in the same folder as the entry assembly.
        /// </summary>
        private const string SELFTEST_XML_LIMITS = "M9430xPretestLimits.xml";
        private SelfTestLimit m_limit;

        #endregion class fields

    }
}
