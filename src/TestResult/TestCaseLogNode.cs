/*
 * A test case log in the detailed result, written as child elements whose result and times are
 * plain strings set by callers. TestStepLogs starts as an empty list and is written as one
 * TestStepLogs element holding one TestStepLog per step.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    public class TestCaseLogNode
    {
        public string Id { get; set; }

        public string NodePath { get; set; }

        public string Result { get; set; }

        public string Description { get; set; }

        public string AggregatedDescription { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string ApplicationVersion { get; set; }

        public string TestCaseRevision { get; set; }

        public string UserName { get; set; }

        [XmlArrayItem("TestStepLog")]
        public List<TestStepLogNode> TestStepLogs { get; set; } = new List<TestStepLogNode>();
    }
}
