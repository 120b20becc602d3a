using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult.JUnit
{
    /// <summary>
    /// The JUnit result of a run: its status and the JUnit testsuites.
    /// </summary>
    [XmlRoot("JUnitTestResult")]
    public class JUnitRootNode : AbstractCITestResultRootNode
    {
        [XmlElement("testsuites")]
        public JUnitTestSuitesNode TestSuites { get; set; }
    }
}
