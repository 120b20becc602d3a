using System.Linq;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using Tricentis.TCAPI;
using Xunit;

namespace CIExecution.Tests
{
    public class CIExecutionManagerTests
    {
        [Fact]
        public void JUnitRunExecutesEnabledEntriesAndSavesEachBuild()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot);

            XmlDocument result = new CIExecutionManager().ExecuteTest("junit");

            Assert.Equal("Failed", result.DocumentElement.GetAttribute("Status"));
            var suite = (XmlElement)result.SelectSingleNode("/JUnitTestResult/testsuites/testsuite");
            Assert.Equal(new[] { "3", "1", "0" }, new[] { "tests", "failures", "skipped" }.Select(suite.GetAttribute));
            Assert.Equal(new[] { "Pay by card", "Redeem voucher", "Find product" },
                result.SelectNodes("//testcase/@name").Cast<XmlNode>().Select(n => n.Value));
            Assert.NotNull(result.SelectSingleNode("//testcase[@name='Pay by card']/failure"));

            var builds = TestWorkspace.Saved.Descendants("TCFolder").Single(f => (string)f.Attribute("Name") == "Builds");
            var mandate = builds.Element("TCFolder").Element("ExecutionList");
            Assert.Equal("True", (string)mandate.Attribute("IsMandate"));
            Assert.Equal(3, mandate.Element("ExecutionLog").Elements("ExecutionTestCaseLog").Count());

            new CIExecutionManager().ExecuteTest("junit");
            Assert.Equal(2, TestWorkspace.Saved.Descendants("TCFolder").Single(f => (string)f.Attribute("Name") == "Builds").Elements("TCFolder").Count());
        }

        [Theory]
        [InlineData(TestWorkspace.BuildRoot, "Failed to identify any ContinuousIntegration ExecutionLists!")]
        [InlineData(TestWorkspace.CheckoutList, "No ContinuousIntegrationBuildRootFolder found in project!")]
        [InlineData(TestWorkspace.CheckoutList + TestWorkspace.BuildRoot + TestWorkspace.BuildRoot, "More than one matching BuildRootFolder found!")]
        [InlineData("<ExecutionList Name='Off' ContinuousIntegration='True'><ExecutionEntry Name='x' Disabled='True' /></ExecutionList>" + TestWorkspace.BuildRoot,
            "No enabled ExecutionListEntries found for current execution.")]
        public void RunFailsWithCIExceptionAndClosesTheWorkspace(string content, string expectedMessage)
        {
            TestWorkspace.Write(content);

            var exception = Assert.Throws<CIException>(() => new CIExecutionManager().ExecuteTest("junit"));

            Assert.StartsWith(expectedMessage, exception.Message);
            Assert.False(TCAPI.Instance?.IsWorkspaceOpen ?? false);
        }
    }
}
