/*
 * One test step log within a test case log, every field a string written as an element. Its value
 * logs start as an empty list and are wrapped in one TestStepValueLogs element, with a
 * TestStepValueLog child each.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    public class TestStepLogNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Detail { get; set; }

        public string Result { get; set; }

        public string LogInfo { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string Description { get; set; }

        [XmlArrayItem("TestStepValueLog")]
        public List<TestStepValueLogNode> TestStepValueLogs { get; set; } = new List<TestStepValueLogNode>();
    }
}
