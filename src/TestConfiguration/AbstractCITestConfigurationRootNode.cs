namespace TOSCAContinuousIntegration.TOSCACIExecution.TestConfiguration
{
    /// <summary>
    /// Base of every test configuration an executor can be given.
    /// </summary>
    public abstract class AbstractCITestConfigurationRootNode
    {
    }
}
