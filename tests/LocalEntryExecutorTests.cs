/*
 * Runs LocalEntryExecutor, which is given a result file path, and expects the JUnit result both in
 * ResultDocument and written to that file, while a run with a configuration is refused by the
 * licence.
 */
using System.IO;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using Xunit;

namespace CIExecution.Tests
{
    public class LocalEntryExecutorTests
    {
        [Fact]
        public void LocalRunWritesTheJUnitResultFile()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot);
            string resultFile = Path.Combine(Path.GetTempPath(), "local-result.xml");
            // Deleting first keeps a file from an earlier run from passing the check; File.Delete
            // does not throw when the file is missing.
            File.Delete(resultFile);
            var executor = new LocalEntryExecutor(resultFile);

            executor.ExecuteTest("junit", null);

            Assert.Equal(resultFile, executor.ResultSaveLocation);
            var saved = new XmlDocument();
            saved.Load(resultFile);
            Assert.Equal(3, saved.SelectNodes("//testcase").Count);
            // The saved file must hold exactly the executor's in-memory result.
            Assert.Equal(executor.ResultDocument.OuterXml, saved.OuterXml);
        }

        [Fact]
        public void LocalRunWithAConfigurationIsRefusedByTheLicence()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.BuildRoot);
            var configuration = new XmlDocument();
            configuration.LoadXml("<TestConfiguration />");

            Assert.Throws<CIException>(() => new LocalEntryExecutor("unused.xml").ExecuteTest("junit", configuration));
        }
    }
}
