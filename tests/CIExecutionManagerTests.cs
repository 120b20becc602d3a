/*
 * Runs CIExecutionManager.ExecuteTest end to end against a workspace file that each test first
 * writes with TestWorkspace.Write. The tests check the JUnit and detailed result documents, the
 * build folders and mandates saved back to the workspace, the CIException messages for unusable
 * workspaces, and that configured runs are refused without changing the saved file.
 */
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
            // The workspace holds the Checkout and Search lists and a build root folder; the other
            // test files expect two entries from the first list and one from the second.
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot);

            XmlDocument result = new CIExecutionManager().ExecuteTest("junit");

            // One failing test case among the three is expected to make the Status of the whole
            // document Failed.
            Assert.Equal("Failed", result.DocumentElement.GetAttribute("Status"));
            var suite = (XmlElement)result.SelectSingleNode("/JUnitTestResult/testsuites/testsuite");
            Assert.Equal(new[] { "3", "1", "0" }, new[] { "tests", "failures", "skipped" }.Select(suite.GetAttribute));
            // Test cases are expected in run order: both entries of the Checkout list, then the
            // one of the Search list.
            Assert.Equal(new[] { "Pay by card", "Redeem voucher", "Find product" },
                result.SelectNodes("//testcase/@name").Cast<XmlNode>().Select(n => n.Value));
            Assert.NotNull(result.SelectSingleNode("//testcase[@name='Pay by card']/failure"));

            // The mandate is expected in a new TCFolder under the Builds folder, flagged IsMandate
            // as the stub's CreateTestMandate sets it, with one ExecutionLog that holds a test
            // case log for each of the three entries.
            var mandate = TestWorkspace.SavedFolder("Builds").Element("TCFolder").Element("ExecutionList");
            Assert.Equal("True", (string)mandate.Attribute("IsMandate"));
            Assert.Equal(3, mandate.Element("ExecutionLog").Elements("ExecutionTestCaseLog").Count());

            // A second run is expected to add its own build folder beside the first rather than
            // reuse it.
            new CIExecutionManager().ExecuteTest("junit");
            Assert.Equal(2, TestWorkspace.SavedFolder("Builds").Elements("TCFolder").Count());
        }

        /// <summary>
        /// The cases are a workspace with no CI lists, one with no build root folder, one with two
        /// build root folders, and one whose only list has just a disabled entry.
        /// </summary>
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

            // StartsWith is used, so the message may carry more text after the expected part.
            Assert.StartsWith(expectedMessage, exception.Message);
            // A missing TCAPI instance counts as a closed workspace, so the manager may either
            // close the workspace or close the whole instance on failure.
            Assert.False(TCAPI.Instance?.IsWorkspaceOpen ?? false);
        }

        [Fact]
        public void OtherResultTypesGiveTheDetailedResult()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot);

            // A null result type is expected to give the detailed TestResult document instead of
            // JUnit.
            XmlDocument result = new CIExecutionManager().ExecuteTest(null);

            Assert.Equal("Failed", result.DocumentElement.GetAttribute("Status"));
            // The empty suffix selects NumberOfTestCases itself, so the expected counts are 3 in
            // all, 2 passed, 1 failed and 0 not executed.
            Assert.Equal(new[] { "3", "2", "1", "0" }, new[] { "", "Passed", "Failed", "NotExecuted" }
                .Select(count => result.SelectSingleNode("/TestResult/TestMandate/ExecutionLog/NumberOfTestCases" + count).InnerText));
            // The entry is found by its Name child element, not by an attribute.
            var entry = result.SelectSingleNode("//ExecutionEntry[Name='Pay by card']");
            Assert.Equal("Pay by card", entry.SelectSingleNode("TestCase/Name").InnerText);
            Assert.Equal("Failed", entry.SelectSingleNode("TestCaseLog/Result").InnerText);
            Assert.Equal(new[] { "Enter card", "Check receipt" },
                entry.SelectNodes("TestCaseLog/TestStepLogs/TestStepLog/Name").Cast<XmlNode>().Select(n => n.InnerText));
            // SelectSingleNode takes the first match in document order, which is the first value
            // log of the first step log.
            var valueLog = entry.SelectSingleNode("TestCaseLog/TestStepLogs/TestStepLog/TestStepValueLogs/TestStepValueLog");
            // ActionMode comes from the stub's XTestStepValue.ActionMode, which gives an empty
            // string when the attribute is missing.
            Assert.Equal(new[] { "4111", "Input" }, new[] { "UsedValue", "ActionMode" }.Select(n => valueLog.SelectSingleNode(n).InnerText));
        }

        [Fact]
        public void ConfiguredRunIsRefusedByTheLicenceAndChangesNothing()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.BuildRoot);
            // A text snapshot of the saved workspace, compared at the end to show that neither
            // refused call wrote anything.
            string before = TestWorkspace.Saved.ToString();

            Assert.Throws<CIException>(() => new CIExecutionManager().ExecuteTest("junit", "<TestConfiguration />"));
            // Both configured overloads, the string one and the XmlDocument one, are expected to
            // be refused.
            Assert.Throws<CIException>(() => new CIExecutionManager().ExecuteTestWithXmlConfiguration("junit", new XmlDocument()));

            Assert.Equal(before, TestWorkspace.Saved.ToString());
        }
    }
}
