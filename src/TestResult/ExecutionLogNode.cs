/*
 * Execution log summary in the detailed result, written as child elements. The counts are plain
 * ints, so they are always written, and an unset count appears as 0.
 */
namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    public class ExecutionLogNode
    {
        public string Id { get; set; }

        public string NodePath { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int NumberOfTestCases { get; set; }

        public int NumberOfTestCasesPassed { get; set; }

        public int NumberOfTestCasesFailed { get; set; }

        public int NumberOfTestCasesNotExecuted { get; set; }
    }
}
