/*
 * The test mandate of the detailed result: its identity, its execution log summary, and its
 * entries, written inside one ExecutionEntries element with one ExecutionEntry child each.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    public class TestMandateNode
    {
        public string Id { get; set; }

        public string NodePath { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ExecutionLogNode ExecutionLog { get; set; }

        [XmlArrayItem("ExecutionEntry")]
        public List<ExecutionEntryNode> ExecutionEntries { get; set; } = new List<ExecutionEntryNode>();
    }
}
