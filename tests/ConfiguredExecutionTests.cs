/*
 * Runs ExecuteTest with a TestConfiguration on the controller from
 * CIExecutionFactory.GetTestExecutionController, checking how configuration elements choose the
 * build root folder, the mandate name, the lists and entries run, the split into test suites and
 * the cleaning of old results. Run wraps each case's inner elements in the TestConfiguration root
 * and always asks for JUnit, so the cases pass only the elements that they test.
 */
using System.Linq;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using Xunit;

namespace CIExecution.Tests
{
    /// <summary>
    /// Configured runs through the controller's own public calls, which stand behind the licence check.
    /// </summary>
    public class ConfiguredExecutionTests
    {
        /// <summary>
        /// An older execution log with a MergeFrom value and one failed test case log; it is put
        /// into the Checkout list to see what cleaning removes.
        /// </summary>
        private const string OldLog = "<ExecutionLog Name='Old' MergeFrom='a;b'><ExecutionTestCaseLog Name='old' Result='Failed' /></ExecutionLog>";

        private static XmlDocument Run(string configuration)
        {
            return CIExecutionFactory.GetTestExecutionController().ExecuteTest("junit", "<TestConfiguration>" + configuration + "</TestConfiguration>");
        }

        /// <summary>
        /// Names are taken in document order, so the expected lists below also fix the run order.
        /// </summary>
        private static string[] TestCaseNames(XmlDocument result) => result.SelectNodes("//testcase/@name").Cast<XmlNode>().Select(n => n.Value).ToArray();

        [Fact]
        public void ConfigurationShapesTheRun()
        {
            // The second folder's ContinuousIntegrationBuildRootFolder value Nightly is what the
            // configured BuildRootFolder is expected to match, so the build must go there and not
            // into the Builds folder.
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot +
                "<TCFolder Name='Nightly builds' PossibleContent='ExecutionList' ContinuousIntegrationBuildRootFolder='Nightly' />");

            XmlDocument result = Run("<BuildRootFolder>Nightly</BuildRootFolder><TestMandateName>Release</TestMandateName>" +
                "<ExecutionTypes><ExecutionType>Nightly</ExecutionType></ExecutionTypes>");

            Assert.Equal("Release", ((XmlElement)result.SelectSingleNode("//testsuite")).GetAttribute("name"));
            // Even with only the Nightly execution type configured, all three test cases are
            // expected to run.
            Assert.Equal(3, TestCaseNames(result).Length);
            var buildFolder = TestWorkspace.SavedFolder("Nightly builds").Element("TCFolder");
            // The build folder name is expected to start with the mandate name followed by text
            // that begins with 2, so only that prefix is checked.
            Assert.StartsWith("Release2", (string)buildFolder.Attribute("Name"));
            Assert.Equal("Release", (string)buildFolder.Element("ExecutionList").Attribute("Name"));
        }

        /// <summary>
        /// Expected: the Smoke type gives both Checkout entries; an entry's surrogate id gives just
        /// that entry; with IgnoreNonMatchingIds an unknown id is skipped and a list's id selects
        /// its whole list; the Env=Prod custom property selects the Search list; both types
        /// together with an entry id give all three.
        /// </summary>
        [Theory]
        [InlineData("<ExecutionTypes><ExecutionType>Smoke</ExecutionType></ExecutionTypes>", "Pay by card,Redeem voucher")]
        [InlineData("<SurrogateIds><SurrogateId>entry-redeem</SurrogateId></SurrogateIds>", "Redeem voucher")]
        [InlineData("<IgnoreNonMatchingIds>true</IgnoreNonMatchingIds><SurrogateIds><SurrogateId>nope</SurrogateId><SurrogateId>list-search</SurrogateId></SurrogateIds>", "Find product")]
        [InlineData("<CustomProperties><CustomProperty Name='Env' Value='Prod' /></CustomProperties>", "Find product")]
        [InlineData("<ExecutionTypes><ExecutionType>Smoke</ExecutionType><ExecutionType>Nightly</ExecutionType></ExecutionTypes><SurrogateIds><SurrogateId>entry-pay</SurrogateId></SurrogateIds>", "Pay by card,Redeem voucher,Find product")]
        public void ConfigurationSelectsListsAndEntries(string configuration, string expectedTestCases)
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot);

            Assert.Equal(expectedTestCases.Split(','), TestCaseNames(Run(configuration)));
        }

        /// <summary>
        /// Expected failures: an unknown id without IgnoreNonMatchingIds, a custom property value
        /// that no list has, and a property with a blank name even beside a well-formed one; here
        /// the message must match exactly.
        /// </summary>
        [Theory]
        [InlineData("<SurrogateIds><SurrogateId>nope</SurrogateId></SurrogateIds>", "ExecutionEntry or ExecutionList could not be found for Id: nope!")]
        [InlineData("<CustomProperties><CustomProperty Name='Env' Value='Dev' /></CustomProperties>", "No Executionlist found, that matches all custom properties!")]
        [InlineData("<CustomProperties><CustomProperty Name='Env' Value='QA' /><CustomProperty Name=' ' Value='x' /></CustomProperties>", "Invalid configuration: Value or name of custom property not provided!")]
        public void ConfigurationThatSelectsNothingFails(string configuration, string expectedMessage)
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot);

            Assert.Equal(expectedMessage, Assert.Throws<CIException>(() => Run(configuration)).Message);
        }

        [Fact]
        public void SplitTestsuitesGivesOneSuitePerListWithThePackageName()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot);

            // PackageName and SplitTestsuites together are expected to give one suite per list,
            // named with the package name, a dot and the list name.
            XmlDocument result = Run("<PackageName>Shop</PackageName><SplitTestsuites>true</SplitTestsuites>");

            var suites = result.SelectNodes("//testsuite").Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "Shop.Checkout", "Shop.Search" }, suites.Select(s => s.GetAttribute("name")));
            // The counts follow the lists: Checkout has 2 tests with 1 failure, Search 1 test with
            // none.
            Assert.Equal(new[] { "2", "1" }, suites.Select(s => s.GetAttribute("tests")));
            Assert.Equal(new[] { "1", "0" }, suites.Select(s => s.GetAttribute("failures")));
            Assert.Equal("Failed", result.DocumentElement.GetAttribute("Status"));
        }

        /// <summary>
        /// By default cleaning is expected to empty the old log and drop its MergeFrom; with
        /// CleanOldResults false both stay.
        /// </summary>
        [Theory]
        [InlineData("", 0, null)]
        [InlineData("<CleanOldResults>false</CleanOldResults>", 1, "a;b")]
        public void OldResultsAreClearedUnlessConfiguredOtherwise(string configuration, int oldLogsLeft, string mergeFromLeft)
        {
            // The replace puts OldLog just before the list's closing tag, making it the list's
            // last child.
            TestWorkspace.Write(TestWorkspace.CheckoutList.Replace("</ExecutionList>", OldLog + "</ExecutionList>") + TestWorkspace.BuildRoot);

            Run(configuration);

            // Single expects the Old log element itself to remain; the run's new logs land under
            // the mandate, since the stub's ExecutionEntry.Run logs into the entry's owning list,
            // so only cleaning can change Old.
            var oldLog = TestWorkspace.Saved.Descendants("ExecutionLog").Single(l => (string)l.Attribute("Name") == "Old");
            Assert.Equal(oldLogsLeft, oldLog.Elements("ExecutionTestCaseLog").Count());
            Assert.Equal(mergeFromLeft, (string)oldLog.Attribute("MergeFrom"));
        }
    }
}
