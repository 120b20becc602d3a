/*
 * One JUnit testsuite element. Counts and times are strings written as attributes exactly as
 * given, so callers format them, and a null one is left out. Each test case is written as a
 * repeated testcase element directly inside the suite, with no wrapping element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult.JUnit
{
    public class JUnitTestSuiteNode
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("tests")]
        public string Tests { get; set; }

        [XmlAttribute("failures")]
        public string Failures { get; set; }

        [XmlAttribute("skipped")]
        public string Skipped { get; set; }

        [XmlAttribute("time")]
        public string Time { get; set; }

        [XmlAttribute("timestamp")]
        public string TimeStamp { get; set; }

        [XmlElement("testcase")]
        public List<JUnitTestCaseNode> TestCase { get; set; } = new List<JUnitTestCaseNode>();

        [XmlElement("system-out")]
        public string Log { get; set; }
    }
}
