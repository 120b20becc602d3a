/*
 * Turns an execution list from the TCAPI object model into report nodes and answers two lookups on
 * it. The JUnit path builds either one suite for the whole list from its execution log, or one
 * suite per top-level folder from the folder's own entries; both write the overall result into the
 * shared root node's Status. The detailed path needs CreateTestMandateNode first, because its
 * returned node is what CreateExecutionEntryLogs and CreateExecutionLog fill. HasExecutionType and
 * TryGetMatchingExecutionListOrEntry decide what to run by reading the list's attribute and
 * matching unique ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult.JUnit;
using TOSCAContinuousIntegration.TOSCACIExecution.Utils;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;
using Tricentis.TCAPIObjects.Objects;

namespace TOSCAContinuousIntegration.TOSCACIExecution.Extensions
{
    public static class ExecutionListExtensions
    {
        /// <summary>
        /// Builds one suite covering every execution entry of the list; counts, time and status
        /// come from the list's actual execution log rather than from the entries.
        /// </summary>
        public static JUnitTestSuiteNode CreateJUnitTestSuiteNode(this ExecutionList testMandate, JUnitRootNode testResult, string additionalPackageName)
        {
            // With a package name, e.g. "Nightly" and a list "Smoke", the suite is named
            // "Nightly.Smoke"; a null or empty package leaves just "Smoke".
            var packageWithName = !String.IsNullOrEmpty(additionalPackageName)
                ? additionalPackageName + "." + testMandate.Name
                : testMandate.Name;
            var testSuiteNode = new JUnitTestSuiteNode();
            testSuiteNode.Name = packageWithName;
            testSuiteNode.Id = testMandate.UniqueId;
            
            
            
            Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Collecting ExecutionLog Information...");
            var executionLog = testMandate.ActualExecutionLog;
            
            
            
            // Without an execution log, Tests, Failures, Skipped, Time, TimeStamp and Log stay
            // unset and the root status is left unchanged, but test cases are still added below.
            if (executionLog != null)
            {
                testSuiteNode.Tests = executionLog.NumberOfTestCases.ToString();
                testSuiteNode.Failures = executionLog.NumberOfTestCasesFailed.ToString();
                // Skipped is whatever neither passed nor failed: 10 test cases, 2 failed and 7
                // passed give 1 skipped.
                var skipped = executionLog.NumberOfTestCases - executionLog.NumberOfTestCasesFailed -
                              executionLog.NumberOfTestCasesPassed;
                testSuiteNode.Skipped = skipped.ToString();
              

                // This overwrites the root status outright instead of combining it with an earlier
                // value.
                testResult.Status = GetStatus(executionLog.NumberOfTestCasesFailed, skipped);
                
                testSuiteNode.Time = Util.GetInvariantSeconds(executionLog.Duration);
                testSuiteNode.TimeStamp = executionLog.StartTime;
                testSuiteNode.Log = executionLog.Description;
            }
            
            testSuiteNode.TestCase.AddRange(testMandate.AllExecutionEntries.Select(executionEntry => executionEntry.CreateJUnitTestCaseNode()));
            return testSuiteNode;
        }

        /// <summary>
        /// Ranks failed above skipped above passed: (2, 1) gives failed, (0, 1) gives skipped and
        /// only (0, 0) gives passed.
        /// </summary>
        private static string GetStatus(int failed, int skipped)
        {
            if (failed != 0)
            {
                return Constants.ExecutionFailed;
            }

            if (skipped != 0)
            {
                return Constants.ExecutionSkipped;
            }

            return Constants.ExecutionPassed;
        }

        /// <summary>
        /// Collects entries depth first, with a folder's direct entries placed before those of its
        /// subfolders, so the result order matters to the timestamp taken from the first entry.
        /// </summary>
        private static IList<ExecutionEntry> GetEntries(this ExecutionEntryFolder folder) 
            => folder.Items.OfType<ExecutionEntry>().Concat(folder.Items.OfType<ExecutionEntryFolder>().SelectMany(GetEntries)).ToList();

        /// <summary>
        /// Only folders directly under the list become suites, so entries lying directly in the
        /// list are not reported here. The Select is lazy: suites are built, and the root status
        /// updated, only when the result is enumerated, and again on each further enumeration.
        /// </summary>
        public static IEnumerable<JUnitTestSuiteNode> CreateJUnitTestSuiteNodes(this ExecutionList testMandate, JUnitRootNode testResult, string additionalPackageName)
        {
            return testMandate.Items.OfType<ExecutionEntryFolder>().Select(item => 
            {
                var packageWithName = !String.IsNullOrEmpty(additionalPackageName) ? $"{additionalPackageName}.{item.Name}" : item.Name;
                var testSuiteNode = new JUnitTestSuiteNode {Name = packageWithName, Id = item.UniqueId};
                
                Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Collecting ExecutionLog Information...");
                var entries = item.GetEntries();
                // Passed_with_Warning counts as passed, so those entries are neither failures nor
                // skips.
                var passedEntries = entries.Where(entry => entry.ActualResult == ExecutionResult.Passed || entry.ActualResult == ExecutionResult.Passed_with_Warning).ToList();
                var failedEntries = entries.Count(entry => entry.ActualResult == ExecutionResult.Failed);
                // Entries with no actual log add 0 to the summed duration.
                var time = entries.Sum(entry => entry?.ActualLog?.Duration ?? 0);
                testSuiteNode.Tests = entries.Count.ToString(); 
                testSuiteNode.Failures = failedEntries.ToString();
                // With 5 entries, 1 failed and 3 passed, Skipped is 1.
                var skipped = entries.Count - failedEntries - passedEntries.Count;
                testSuiteNode.Skipped = skipped.ToString();

                // The root status is the worst of the folders' statuses, ranked as GetStatus ranks them.
                testResult.Status = GetStatus(failedEntries + (testResult.Status == Constants.ExecutionFailed ? 1 : 0), skipped + (testResult.Status == Constants.ExecutionSkipped ? 1 : 0));
                testSuiteNode.Time = Util.GetInvariantSeconds(time);
                // Null when the folder holds no entries or its first entry has no actual log.
                testSuiteNode.TimeStamp = entries.FirstOrDefault()?.ActualLog?.StartTime;
                testSuiteNode.Log = "";
                
                Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Collecting ExecutionEntry/TestCase/ExecutionTestCaseLog Information...");

                testSuiteNode.TestCase.AddRange(entries.Select(executionEntry => executionEntry.CreateJUnitTestCaseNode()));

                return testSuiteNode;
            });
        }
        
        /// <summary>
        /// Throws for any object that is neither an execution list nor a list item. A missing or
        /// empty ExecutionType attribute gives false; otherwise the value is split on ';' with
        /// empty pieces dropped and compared exactly, so "Smoke;;Regression" matches "Regression"
        /// but not "regression", and " Regression" with a space would not match either.
        /// </summary>
        public static bool HasExecutionType(this TCObject itemToExecute, string executionType)
        {
            if (!(itemToExecute is ExecutionList) && !(itemToExecute is ExecutionListItem))
            {
                throw new CIException("Method is not valid on " +  itemToExecute.GetType().Name);
            }

            if (!itemToExecute.HasAttribute("ExecutionType") || string.IsNullOrEmpty(itemToExecute.GetAttributeValue("ExecutionType")))
            {
                return false;
            }

            Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Analyzing ExecutionTypes >" + itemToExecute.GetAttributeValue("ExecutionType")  + "< of Executionlist: " + itemToExecute.DisplayedName);
            return itemToExecute.GetAttributeValue("ExecutionType").Split(new[]{ ';'}, StringSplitOptions.RemoveEmptyEntries).Any(item => executionType == item);
        }
        
        /// <summary>
        /// Stores the new node as the root's TestMandate, replacing any earlier one, and returns it
        /// for the entry and log methods to fill.
        /// </summary>
        public static TestMandateNode CreateTestMandateNode(this ExecutionList testMandate, TestResultRootNode testResult)
        {
            var testMandateNode = new TestMandateNode();
            testMandateNode.Id = testMandate.UniqueId;
            testMandateNode.NodePath = testMandate.NodePath;
            testMandateNode.Name = testMandate.Name;
            testMandateNode.Description = testMandate.Description;
            
            testResult.TestMandate = testMandateNode;
            return testMandateNode;
        }
        
        /// <summary>
        /// Adds one node per entry in AllExecutionEntries order, each filled by the two
        /// CreateTestCaseLogs calls before it is added.
        /// </summary>
        public static void CreateExecutionEntryLogs(this ExecutionList testMandate, TestMandateNode testMandateNode)
        {
            foreach (var executionEntry in testMandate.AllExecutionEntries)
            {
                var executionEntryNode = new ExecutionEntryNode();
                executionEntryNode.Id = executionEntry.UniqueId; 
                executionEntryNode.NodePath = executionEntry.NodePath;
                executionEntryNode.Name = executionEntry.Name;

                executionEntry.CreateTestCaseLogs(executionEntryNode);
                
                
                var executionTestCaseLog = executionEntry.ActualLog;
                if (executionTestCaseLog != null)
                {
                    // This call assigns executionEntryNode.TestCaseLog, so when an actual log
                    // exists it replaces whatever that property held after the entry-level call
                    // above.
                    executionTestCaseLog.CreateTestCaseLogs(executionEntryNode);
                }
                
                testMandateNode.ExecutionEntries.Add(executionEntryNode);
            }
        }
        
        /// <summary>
        /// Leaves ExecutionLog untouched when the list has no actual execution log.
        /// </summary>
        public static void CreateExecutionLog(this ExecutionList testMandate, TestMandateNode testMandateNode)
        {
            var executionLog = testMandate.ActualExecutionLog;
            if (executionLog != null)
            {
                var executionLogNode = new ExecutionLogNode();
                executionLogNode.Id = executionLog.UniqueId; 
                executionLogNode.NodePath = executionLog.NodePath;
                executionLogNode.Name = executionLog.Name;
                executionLogNode.Description = executionLog.Description;
                executionLogNode.NumberOfTestCases = executionLog.NumberOfTestCases;
                executionLogNode.NumberOfTestCasesPassed = executionLog.NumberOfTestCasesPassed;
                executionLogNode.NumberOfTestCasesFailed = executionLog.NumberOfTestCasesFailed;
                executionLogNode.NumberOfTestCasesNotExecuted = executionLog.NumberOfTestCasesNotExecuted;

                testMandateNode.ExecutionLog = executionLogNode;
            }

        }

        /// <summary>
        /// The list's own id is checked before its entries, and entries are searched in
        /// AllExecutionEntries order, so the first exact id match wins; on no match the out value
        /// is null and the result false.
        /// </summary>
        public static bool TryGetMatchingExecutionListOrEntry(this ExecutionList executionList, string surrogateId, out TCObject matchingEntry)
        {
            if (executionList.UniqueId.Equals(surrogateId))
            {
                Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Found ExecutionList: " + executionList.Name + " for Id: " + surrogateId);
                matchingEntry = executionList;
                return true;
            }

            foreach (var entry in executionList.AllExecutionEntries)
            {
                if (entry.UniqueId.Equals(surrogateId))
                {
                    Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Found ExecutionEntry: " + entry.Name + " for Id: " + surrogateId);
                    matchingEntry = entry;
                    return true;
                }
            }

            matchingEntry = null;
            return false;
        }
    }
}
