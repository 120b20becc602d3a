using System.Collections.Generic;
using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestConfiguration
{
    /// <summary>
    /// The test configuration file; every element may be left out.
    /// </summary>
    [XmlRoot("TestConfiguration")]
    public class TestConfigurationRootNode : AbstractCITestConfigurationRootNode
    {
        public string BuildRootFolder { get; set; }

        public string TestMandateName { get; set; }

        public string PackageName { get; set; }

        public bool SplitTestsuites { get; set; }

        /// <summary>
        /// Null when left out, which callers treat as true.
        /// </summary>
        public bool? CleanOldResults { get; set; }

        public bool IgnoreNonMatchingIds { get; set; }

        [XmlArrayItem("ExecutionType")]
        public List<string> ExecutionTypes { get; set; }

        [XmlArrayItem("SurrogateId")]
        public List<string> SurrogateIds { get; set; }

        [XmlArrayItem("CustomProperty")]
        public List<CustomProperty> CustomProperties { get; set; }
    }
}
