using Tricentis.TCAPIHelper;

namespace TOSCAContinuousIntegration.TOSCACISharedLib.Logging
{
    /// <summary>
    /// The one logger instance handed to helpers that log through an object.
    /// </summary>
    public sealed class SingletonLogger : ILogger
    {
        public static SingletonLogger Instance { get; } = new SingletonLogger();

        private SingletonLogger()
        {
        }

        public void Info(string message)
        {
            Logger.Info(typeof(SingletonLogger), message);
        }
    }
}
