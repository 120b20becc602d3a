/*
 * Extension methods that turn an execution entry into report nodes. One builds a JUnit test case
 * node from the entry's current log; the other attaches a test case node to an existing
 * ExecutionEntryNode.
 */
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult.JUnit;
using TOSCAContinuousIntegration.TOSCACIExecution.Utils;
using Tricentis.TCAPIObjects.Objects;

namespace TOSCAContinuousIntegration.TOSCACIExecution.Extensions
{
    public static class ExecutionEntryExtensions
    {
        public static JUnitTestCaseNode CreateJUnitTestCaseNode(this ExecutionEntry executionEntry)
        {
            JUnitTestCaseNode jUnitTestCaseNode = new JUnitTestCaseNode
            {
                Name = executionEntry.Name
            };

            ExecutionTestCaseLog actualLog = executionEntry.ActualLog;
            // Without a log, the node carries only the name and is marked skipped.
            if (actualLog == null)
            {
                jUnitTestCaseNode.Skipped = "";

                return jUnitTestCaseNode;
            }

            // Time, timestamp and log are filled for every logged entry, including skipped and
            // passed ones.
            jUnitTestCaseNode.Time = Util.GetInvariantSeconds(actualLog.Duration);
            jUnitTestCaseNode.TimeStamp = actualLog.StartTime;
            jUnitTestCaseNode.Log = actualLog.AggregatedDescription;

            // An entry logged with no result is reported as skipped, yet it keeps the timing
            // filled above.
            if (actualLog.Result == ExecutionResult.NoResult)
            {
                jUnitTestCaseNode.Skipped = "";
                return jUnitTestCaseNode;
            }

            // Any result other than Failed or Error, including Passed, yields a node with no
            // failure.
            if (actualLog.Result != ExecutionResult.Failed && actualLog.Result != ExecutionResult.Error)
            {
                return jUnitTestCaseNode;
            }

            // Failed and Error are both reported as a failure with a fixed message, and the log's
            // aggregated description serves as the failure text.
            JUnitTestCaseFailure jUnitTestCaseFailure = new JUnitTestCaseFailure()
            {
                Message = "Test failure",
                Text = actualLog.AggregatedDescription
            };
            jUnitTestCaseNode.Failure = jUnitTestCaseFailure;

            return jUnitTestCaseNode;
        }

        /// <summary>
        /// Copies the id, path, name and description of the entry's test case into a new
        /// TestCaseNode on executionEntryNode. Without a test case, the node is left unchanged.
        /// </summary>
        public static void CreateTestCaseLogs(this ExecutionEntry executionEntry, ExecutionEntryNode executionEntryNode)
        {
            TestCase testCase = executionEntry.TestCase;
            if (testCase == null)
            {
                return;
            }
            TestCaseNode testCaseNode = new TestCaseNode();
            testCaseNode.Id = testCase.UniqueId;
            testCaseNode.NodePath = testCase.NodePath;
            testCaseNode.Name = testCase.Name;
            testCaseNode.Description = testCase.Description;
            executionEntryNode.TestCase = testCaseNode;
        }
    }
}
