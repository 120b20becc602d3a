using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    /// <summary>
    /// Base of every result an executor returns; the root carries the overall status.
    /// </summary>
    public abstract class AbstractCITestResultRootNode
    {
        [XmlAttribute]
        public string Status { get; set; }
    }
}
