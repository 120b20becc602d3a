/*
 * Copies an execution test case log into a TestCaseLogNode attached to an execution entry node,
 * then walks its test step logs and each step's value logs to build nested step and value nodes.
 * CreateTestCaseLogs is the only public entry point: it fills and attaches the test case node,
 * then hands it to the private step builder, which in turn calls the value builder per step. Only
 * step and value logs of the ExecutionX types are copied; OfType drops every other kind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using TOSCAContinuousIntegration.TOSCACIExecution.Utils;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;
using Tricentis.TCAPIObjects.Objects;

namespace TOSCAContinuousIntegration.TOSCACIExecution.Extensions
{
    public static class ExecutionLogExtension
    {
        /// <summary>
        /// Appends one step node per ExecutionXTestStepLog in source order, with each step's value
        /// nodes filled before the step is added.
        /// </summary>
        private static void CreateExecutionTestStepLogs(ExecutionTestCaseLog testCaseLog, TestCaseLogNode testCaseLogNode)
        {
            var testStepLogs = testCaseLog.TestStepLogs.OfType<ExecutionXTestStepLog>();
            foreach (var executionXTestStepLog in testStepLogs)
            {
                var testStepLogNode = new TestStepLogNode();
                testStepLogNode.Id = executionXTestStepLog.UniqueId; 
                testStepLogNode.Name = executionXTestStepLog.Name; 
                testStepLogNode.Detail = executionXTestStepLog.Detail;
                // Results are stored as strings converted by Util rather than as enum values.
                testStepLogNode.Result = Util.GetExecutionResultAsString(executionXTestStepLog.Result);
                testStepLogNode.LogInfo = executionXTestStepLog.LogInfo;
                testStepLogNode.StartTime = executionXTestStepLog.StartTime;
                testStepLogNode.EndTime = executionXTestStepLog.EndTime;
                testStepLogNode.Description = executionXTestStepLog.Description;
                
                Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Collecting TestStepValueLog Information...");
                var testStepValueLogs = executionXTestStepLog.TestStepValueLogs;
                testStepLogNode.CreateTestStepValueLogs(testStepValueLogs.OfType<ExecutionXTestStepValueLog>());

                testCaseLogNode.TestStepLogs.Add(testStepLogNode);
            }
        }

        /// <summary>
        /// Appends value nodes in the order the logs are enumerated.
        /// </summary>
        private static void CreateTestStepValueLogs(this TestStepLogNode testStepLogNode, IEnumerable<ExecutionXTestStepValueLog> valueLogs)
        {
            if (valueLogs == null)
            {
                return;
            }
            
            foreach (var executionXTestStepValueLog in valueLogs)
            {
                var testStepValueLogNode = CreateTestStepValueLogNode(executionXTestStepValueLog);
                testStepLogNode.TestStepValueLogs.Add(testStepValueLogNode);
            }
        }
        
        /// <summary>
        /// ActionMode is null when the value log has no XTestStepValue, because the
        /// null-conditional covers the whole ActionMode.ToString() chain.
        /// </summary>
        private static TestStepValueLogNode CreateTestStepValueLogNode(ExecutionXTestStepValueLog executionXTestStepValueLog)
        {
            return new TestStepValueLogNode
            {
                Id = executionXTestStepValueLog.UniqueId,
                Name = executionXTestStepValueLog.Name,
                Detail = executionXTestStepValueLog.Detail,
                Result = Util.GetExecutionResultAsString(executionXTestStepValueLog.Result),
                LogInfo = executionXTestStepValueLog.LogInfo,
                StartTime = executionXTestStepValueLog.StartTime,
                EndTime = executionXTestStepValueLog.EndTime,
                Description = executionXTestStepValueLog.Description,
                ActionMode = executionXTestStepValueLog.XTestStepValue?.ActionMode.ToString(),
                UsedValue = executionXTestStepValueLog.UsedValue,
            };
        }
        
        /// <summary>
        /// Replaces any TestCaseLog already on the entry node. The node is attached before its step
        /// logs are built, and the steps are added to that same object, so they appear under the
        /// attached node.
        /// </summary>
        public static void CreateTestCaseLogs(this ExecutionTestCaseLog testCaseLog, ExecutionEntryNode executionEntryNode)
        {
            var testCaseLogNode = new TestCaseLogNode();
            testCaseLogNode.Id = testCaseLog.UniqueId;
            testCaseLogNode.NodePath = testCaseLog.NodePath;
            testCaseLogNode.Result = Util.GetExecutionResultAsString(testCaseLog.Result); 
            testCaseLogNode.Description = testCaseLog.Description;
            testCaseLogNode.AggregatedDescription = testCaseLog.AggregatedDescription;
            testCaseLogNode.StartTime = testCaseLog.StartTime;
            testCaseLogNode.EndTime = testCaseLog.EndTime;
            testCaseLogNode.ApplicationVersion = testCaseLog.ApplicationVersion;
            testCaseLogNode.TestCaseRevision = testCaseLog.TestCaseRevision; 
            testCaseLogNode.UserName = testCaseLog.UserName; 

            executionEntryNode.TestCaseLog = testCaseLogNode;
            
            Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Collecting TestStepLog Information...");
            CreateExecutionTestStepLogs(testCaseLog, testCaseLogNode);
        }
    }
}
