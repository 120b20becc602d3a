/*
 * The test case of an entry in the detailed result: Id, NodePath, Name and Description.
 */
namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    public class TestCaseNode
    {
        public string Id { get; set; }

        public string NodePath { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
