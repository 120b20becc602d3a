/*
 * The JUnit testsuites element; each suite is written as a repeated testsuite child, with none for
 * an empty list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult.JUnit
{
    public class JUnitTestSuitesNode
    {
        [XmlElement("testsuite")]
        public List<JUnitTestSuiteNode> TestSuite { get; set; } = new List<JUnitTestSuiteNode>();
    }
}
