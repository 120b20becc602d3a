using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using TOSCAContinuousIntegration.TOSCACIExecution.TestConfiguration;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using Tricentis.TCAPIObjects.Objects;

namespace TOSCAContinuousIntegration.TOSCACIExecution.Utils
{
    /// <summary>
    /// Reads test configurations and writes test results with XmlSerializer, and formats times.
    /// </summary>
    public static class Util
    {
        public static AbstractCITestConfigurationRootNode CreateTestConfigurationFromXml(XmlDocument testConfiguration)
        {
            return CreateTypedTestConfiguration<TestConfigurationRootNode>(testConfiguration);
        }

        /// <summary>
        /// Null in, null out.
        /// </summary>
        public static T CreateTypedTestConfiguration<T>(XmlDocument testConfiguration) where T : AbstractCITestConfigurationRootNode
        {
            if (testConfiguration == null)
            {
                return null;
            }

            using (var reader = new XmlNodeReader(testConfiguration))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// The configuration as the given type, or null when it is none or of another type.
        /// </summary>
        public static T ConvertTestConfiguration<T>(AbstractCITestConfigurationRootNode testConfigurationRoot) where T : AbstractCITestConfigurationRootNode
        {
            return testConfigurationRoot as T;
        }

        public static XmlDocument CreateXmlFromTypedTestResult(AbstractCITestResultRootNode testResultRootNode)
        {
            var document = new XmlDocument();
            using (XmlWriter writer = document.CreateNavigator().AppendChild())
            {
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add("", "");
                new XmlSerializer(testResultRootNode.GetType()).Serialize(writer, testResultRootNode, namespaces);
            }
            return document;
        }

        public static string GetTimeStamp()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A duration in milliseconds as seconds, with a dot whatever the machine's culture.
        /// </summary>
        public static string GetInvariantSeconds(double durationInMilliseconds)
        {
            return TimeSpan.FromMilliseconds(durationInMilliseconds).TotalSeconds.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetExecutionResultAsString(ExecutionResult executionResult)
        {
            return executionResult.ToString();
        }
    }
}
