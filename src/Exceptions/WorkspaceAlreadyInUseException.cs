namespace TOSCAContinuousIntegration.TOSCACIExecution.Exceptions
{
    /// <summary>
    /// Thrown when the API already has a workspace open, so another execution is using it.
    /// </summary>
    public class WorkspaceAlreadyInUseException : CIException
    {
        public WorkspaceAlreadyInUseException(string message) : base(message)
        {
        }
    }
}
