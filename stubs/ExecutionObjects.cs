// Stand-in for the host API's execution objects: lists, entry folders and entries, their runs and
// test mandates (shared/host-stand-in.md). There is no system under test: a test step's outcome
// is its Result property.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Tricentis.TCAPIObjects.Objects
{
    public enum ExecutionResult
    {
        NoResult,
        Passed,
        Passed_with_Warning,
        Failed,
        Error,
        Unknown
    }

    public class ExecutionList : OwnedItem
    {
        /// <summary>Several lists, checked out together.</summary>
        public class List : System.Collections.Generic.List<ExecutionList>
        {
            public void AddAllFrom(IEnumerable<TCObject> items)
            {
                AddRange(items.Cast<ExecutionList>());
            }

            public bool IsTaskApplicable(string taskName) => Count > 0 && this.All(list => list.IsTaskApplicable(taskName));

            public void Checkout()
            {
                ForEach(list => list.Checkout());
            }
        }

        public bool IsMandate => GetBool("IsMandate");

        public TCFolder ParentFolder => Workspace.Wrap(Element.Parent) as TCFolder;

        public IEnumerable<ExecutionListItem> Items => Element.Elements().Select(Workspace.Wrap).OfType<ExecutionListItem>().ToArray();

        public IEnumerable<ExecutionEntry> AllExecutionEntries => Element.Descendants("ExecutionEntry").Select(e => (ExecutionEntry)Workspace.Wrap(e)).ToArray();

        public IEnumerable<ExecutionLog> ExecutionLogs => Children<ExecutionLog>("ExecutionLog").ToArray();

        public ExecutionLog ActualExecutionLog => ExecutionLogs.LastOrDefault();

        internal ExecutionLog GetOrCreateActualExecutionLog()
        {
            return ActualExecutionLog ?? (ExecutionLog)Workspace.Wrap(Workspace.Create(Element, "ExecutionLog", ("Name", Name)));
        }

        /// <summary>
        /// One entry folder per source list, in first-seen order, holding a new entry for each
        /// given entry of that list.
        /// </summary>
        public void AssignTestMandate(IEnumerable<TCObject> objects)
        {
            foreach (var entriesOfList in objects.OfType<ExecutionEntry>().GroupBy(entry => entry.OwningList))
            {
                XElement folder = Workspace.Create(Element, "ExecutionEntryFolder", ("Name", entriesOfList.Key.Name));
                foreach (ExecutionEntry entry in entriesOfList)
                {
                    Workspace.Create(folder, "ExecutionEntry", ("Name", entry.Name), ("TestCase", entry.Get("TestCase")));
                }
            }
        }

        public void Run()
        {
            foreach (ExecutionEntry entry in AllExecutionEntries)
            {
                entry.Run();
            }
        }
    }

    public class ExecutionListItem : TCObject
    {
        public bool Disabled => GetBool("Disabled");

        public bool AnyParentDisabled => Element.Ancestors("ExecutionEntryFolder").Any(e => ((ExecutionListItem)Workspace.Wrap(e)).Disabled);

        /// <summary>The list that holds this item directly; null inside an entry folder.</summary>
        public ExecutionList ExecutionList => Workspace.Wrap(Element.Parent) as ExecutionList;

        public ExecutionEntryFolder ParentFolder => Workspace.Wrap(Element.Parent) as ExecutionEntryFolder;

        internal ExecutionList OwningList => (ExecutionList)Workspace.Wrap(Element.Ancestors("ExecutionList").First());
    }

    public class ExecutionEntryFolder : ExecutionListItem
    {
        public IEnumerable<ExecutionListItem> Items => Element.Elements().Select(Workspace.Wrap).OfType<ExecutionListItem>().ToArray();
    }

    public class ExecutionEntry : ExecutionListItem
    {
        public TestCase TestCase => (TestCase)Workspace.Wrap(Workspace.Elements("TestCase").FirstOrDefault(e => (string)e.Attribute("Name") == Get("TestCase")));

        /// <summary>The newest log of this entry in its list's actual execution log.</summary>
        public ExecutionTestCaseLog ActualLog => OwningList.ActualExecutionLog?.LatestLogOf(this);

        public ExecutionResult ActualResult => ActualLog?.Result ?? ExecutionResult.NoResult;

        /// <summary>
        /// Runs the test case: a step log per test step, a value log per step value; the result is
        /// the worst step result, NoResult without steps.
        /// </summary>
        public void Run()
        {
            ExecutionLog executionLog = OwningList.GetOrCreateActualExecutionLog();
            Stopwatch stopwatch = Stopwatch.StartNew();
            string startTime = Now();
            XElement log = Workspace.Create(executionLog.Element, "ExecutionTestCaseLog", ("Name", Name), ("ExecutionEntry", UniqueId),
                ("UserName", Workspace.Login), ("StartTime", startTime));

            var results = new List<ExecutionResult>();
            foreach (XElement step in TestCase?.Element.Elements("TestStep") ?? Enumerable.Empty<XElement>())
            {
                string result = (string)step.Attribute("Result") ?? nameof(ExecutionResult.Passed);
                results.Add(Enum.Parse<ExecutionResult>(result, true));
                XElement stepLog = Workspace.Create(log, "ExecutionXTestStepLog", ("Name", step.Attribute("Name")?.Value), ("Result", result),
                    ("StartTime", startTime), ("EndTime", Now()));
                foreach (XElement value in step.Elements("TestStepValue"))
                {
                    Workspace.Create(stepLog, "ExecutionXTestStepValueLog", ("Name", value.Attribute("Name")?.Value), ("Result", result),
                        ("UsedValue", value.Attribute("Value")?.Value), ("XTestStepValue", value.Attribute("UniqueId").Value),
                        ("StartTime", startTime), ("EndTime", Now()));
                }
            }

            ExecutionResult[] worstFirst = { ExecutionResult.Error, ExecutionResult.Failed, ExecutionResult.Passed_with_Warning, ExecutionResult.Passed };
            log.SetAttributeValue("Result", worstFirst.Where(results.Contains).DefaultIfEmpty(ExecutionResult.NoResult).First());
            log.SetAttributeValue("AggregatedDescription", string.Join("; ", log.Elements().Select(s => $"{s.Attribute("Name")?.Value}: {s.Attribute("Result").Value}")));
            log.SetAttributeValue("EndTime", Now());
            log.SetAttributeValue("Duration", stopwatch.Elapsed.TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
        }

        private static string Now() => DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
    }
}
