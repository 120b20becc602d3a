using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    /// <summary>
    /// The detailed result of a run.
    /// </summary>
    [XmlRoot("TestResult")]
    public class TestResultRootNode : AbstractCITestResultRootNode
    {
        public TestMandateNode TestMandate { get; set; }
    }
}
