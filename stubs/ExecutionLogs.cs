// Stand-in for the host API's execution logs: a list's execution logs, the test case logs of its
// entries, and their step and step value logs (shared/host-stand-in.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Tricentis.TCAPIObjects.Objects
{
    public class ExecutionLog : OwnedItem
    {
        private const string ClearAutoMergeListTask = "Tricentis.TCCore.BusinessObjects.Tasks.ClearAutoMergeListTask";

        private ExecutionList List => (ExecutionList)OwningObject;

        internal ExecutionTestCaseLog LatestLogOf(ExecutionEntry entry) =>
            Children<ExecutionTestCaseLog>("ExecutionTestCaseLog").LastOrDefault(log => log.Get("ExecutionEntry") == entry.UniqueId);

        private IEnumerable<ExecutionResult> Results => List.AllExecutionEntries.Select(entry => LatestLogOf(entry)?.Result ?? ExecutionResult.NoResult);

        public int NumberOfTestCases => List.AllExecutionEntries.Count();

        public int NumberOfTestCasesPassed => Results.Count(r => r == ExecutionResult.Passed || r == ExecutionResult.Passed_with_Warning);

        public int NumberOfTestCasesFailed => Results.Count(r => r == ExecutionResult.Failed || r == ExecutionResult.Error);

        public int NumberOfTestCasesNotExecuted => NumberOfTestCases - NumberOfTestCasesPassed - NumberOfTestCasesFailed;

        public double Duration => List.AllExecutionEntries.Sum(entry => LatestLogOf(entry)?.Duration ?? 0);

        public string StartTime => Children<ExecutionTestCaseLog>("ExecutionTestCaseLog").FirstOrDefault()?.StartTime;

        public IEnumerable<string> MergeFrom => (Get("MergeFrom") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);

        public void ClearLog(MsgBoxResult_YesNo confirmation)
        {
            if (confirmation == MsgBoxResult_YesNo.Yes)
            {
                Element.Elements("ExecutionTestCaseLog").Remove();
            }
        }

        public void ExecuteTask(string taskName)
        {
            if (taskName != ClearAutoMergeListTask)
            {
                throw new InvalidOperationException("Task not applicable: " + taskName);
            }
            Element.SetAttributeValue("MergeFrom", null);
        }
    }

    /// <summary>What step logs and step value logs have in common.</summary>
    public abstract class ExecutionStepLogBase : TCObject
    {
        public string Detail => Get("Detail");

        public ExecutionResult Result => Enum.TryParse(Get("Result"), true, out ExecutionResult result) ? result : ExecutionResult.NoResult;

        public string LogInfo => Get("LogInfo");

        public string StartTime => Get("StartTime");

        public string EndTime => Get("EndTime");
    }

    public class ExecutionTestCaseLog : ExecutionStepLogBase
    {
        public double Duration => double.Parse(Get("Duration") ?? "0", CultureInfo.InvariantCulture);

        public string AggregatedDescription => Get("AggregatedDescription");

        public string ApplicationVersion => Get("ApplicationVersion");

        public string TestCaseRevision => Get("TestCaseRevision");

        public string UserName => Get("UserName");

        public IEnumerable<TCObject> TestStepLogs => Children<TCObject>("ExecutionXTestStepLog").ToArray();
    }

    public class ExecutionXTestStepLog : ExecutionStepLogBase
    {
        public IEnumerable<TCObject> TestStepValueLogs => Children<TCObject>("ExecutionXTestStepValueLog").ToArray();
    }

    public class ExecutionXTestStepValueLog : ExecutionStepLogBase
    {
        public string UsedValue => Get("UsedValue");

        public XTestStepValue XTestStepValue => (XTestStepValue)Workspace.Wrap(Workspace.Elements("TestStepValue").FirstOrDefault(e => (string)e.Attribute("UniqueId") == Get("XTestStepValue")));
    }
}
