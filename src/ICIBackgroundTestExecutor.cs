using System.Xml;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    /// <summary>
    /// Runs one background execution and reports its progress to the polling manager.
    /// </summary>
    public interface ICIBackgroundTestExecutor
    {
        bool ExecutionCancelled { get; }

        void ExecuteTest(string resultType, XmlDocument testConfiguration);

        CIExecutionInfo GetExecutionInfo(byte[] previousHash);

        void Stop();
    }
}
