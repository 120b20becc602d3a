using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult.JUnit
{
    public class JUnitTestCaseNode
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("time")]
        public string Time { get; set; }

        [XmlAttribute("timestamp")]
        public string TimeStamp { get; set; }

        /// <summary>
        /// An empty string marks the case skipped; null leaves the element out.
        /// </summary>
        [XmlElement("skipped")]
        public string Skipped { get; set; }

        [XmlElement("failure")]
        public JUnitTestCaseFailure Failure { get; set; }

        [XmlElement("system-out")]
        public string Log { get; set; }
    }
}
