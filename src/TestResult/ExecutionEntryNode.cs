/*
 * One execution entry of the detailed result, written as child elements: Id, NodePath and Name,
 * then nested TestCase and TestCaseLog nodes.
 */
namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    public class ExecutionEntryNode
    {
        public string Id { get; set; }

        public string NodePath { get; set; }

        public string Name { get; set; }

        public TestCaseNode TestCase { get; set; }

        public TestCaseLogNode TestCaseLog { get; set; }
    }
}
