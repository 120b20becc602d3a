/*
 * One step value log inside a step log: the same string fields as a step log, plus ActionMode and
 * UsedValue, with no nested list of its own.
 */
namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult
{
    public class TestStepValueLogNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Detail { get; set; }

        public string Result { get; set; }

        public string LogInfo { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string Description { get; set; }

        public string ActionMode { get; set; }

        public string UsedValue { get; set; }
    }
}
