namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    /// <summary>
    /// The result of one execution entry as reported while a background execution runs.
    /// </summary>
    public enum ExecutionEntryResult
    {
        NoResult,
        Passed,
        Failed,
        Error,
        Unknown
    }
}
