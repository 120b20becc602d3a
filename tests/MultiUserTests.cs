/*
 * Runs the manager on workspaces that are not single-user and checks that the run gives the same
 * outcome as in single-user mode, releases every checkout it took and includes items for
 * synchronization only when it succeeds.
 */
using System.Linq;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using Xunit;

namespace CIExecution.Tests
{
    /// <summary>
    /// Runs on workspaces that are not single-user, with the login "Admin" and another user "Other".
    /// </summary>
    public class MultiUserTests
    {
        /// <summary>
        /// Tests, failures and skipped of the first test suite, followed by the document's Status,
        /// so two runs can be compared as one array.
        /// </summary>
        private static string[] Outcome(XmlDocument result) =>
            new[] { "tests", "failures", "skipped" }.Select(((XmlElement)result.SelectSingleNode("//testsuite")).GetAttribute)
                .Append(result.DocumentElement.GetAttribute("Status")).ToArray();

        /// <summary>
        /// Elements of the saved file still checked out to the login; the stub clears these only in
        /// CheckInAll, which also writes the file.
        /// </summary>
        private static int CheckedOutByLogin => TestWorkspace.Saved.Descendants().Count(e => (string)e.Attribute("CheckedOutBy") == "Admin");

        /// <summary>
        /// Elements that still carry IncludeForSynchronization at all; the stub's include calls
        /// remove the attribute, so zero means everything is included.
        /// </summary>
        private static int Excluded => TestWorkspace.Saved.Descendants().Count(e => e.Attribute("IncludeForSynchronization") != null);

        [Fact]
        public void MultiUserRunGivesTheSameResultAndChecksEverythingIn()
        {
            string content = TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot;
            TestWorkspace.Write(content);
            string[] singleUser = Outcome(new CIExecutionManager().ExecuteTest("junit"));
            // The same content is written again as a multi-user workspace, replacing the
            // single-user file before the second run.
            TestWorkspace.Write(content, singleUser: false);

            Assert.Equal(singleUser, Outcome(new CIExecutionManager().ExecuteTest("junit")));

            Assert.Equal(0, CheckedOutByLogin);
            // Only one ExecutionLog, the new mandate's, is expected in the saved file.
            Assert.Single(TestWorkspace.Saved.Descendants("ExecutionLog"));
        }

        [Fact]
        public void ExcludedListIsIncludedAndRuns()
        {
            // The replace adds IncludeForSynchronization='False' before each UniqueId attribute in
            // the Search list's text, excluding each of those elements.
            TestWorkspace.Write(TestWorkspace.SearchList.Replace("UniqueId=", "IncludeForSynchronization='False' UniqueId=") + TestWorkspace.BuildRoot, singleUser: false);

            XmlDocument result = new CIExecutionManager().ExecuteTest("junit");

            Assert.Equal("Passed", result.DocumentElement.GetAttribute("Status"));
            // The run is expected to include the list and everything it needs, leaving no element
            // excluded.
            Assert.Equal(0, Excluded);
        }

        /// <summary>
        /// Cases: the build root folder is held by Other, so its checkout gives up after one
        /// second; a list's execution log is held by Other; a list itself is held by Other.
        /// </summary>
        [Theory]
        [InlineData("<TCFolder Name='Builds' PossibleContent='ExecutionList' ContinuousIntegrationBuildRootFolder='True' CheckedOutBy='Other' />" + TestWorkspace.ExcludedList,
            "Folder Builds could not be checked out within 1 seconds.")]
        [InlineData(TestWorkspace.BuildRoot + TestWorkspace.ExcludedList +
            "<ExecutionList Name='Held' ContinuousIntegration='True'><ExecutionEntry Name='x' /><ExecutionLog CheckedOutBy='Other' /></ExecutionList>",
            "Executionlog of Execuitonlist >Held< is checked out by another user!")]
        [InlineData(TestWorkspace.BuildRoot + "<ExecutionList Name='Held' ContinuousIntegration='True' CheckedOutBy='Other'><ExecutionEntry Name='x' /></ExecutionList>",
            "Not all ExecutionLists could be checked out!")]
        public void RunWithoutRightsFailsBeforeIncludingAndChecksInAgain(string content, string expectedMessage)
        {
            TestWorkspace.Write(content, singleUser: false);
            // Exclusions are counted beforehand so the run is expected to fail before it includes
            // anything.
            int excluded = Excluded;

            Assert.Equal(expectedMessage, Assert.Throws<CIException>(() => new CIExecutionManager().ExecuteTest("junit")).Message);

            // Whatever the failed run checked out is expected to be checked in again.
            Assert.Equal(0, CheckedOutByLogin);
            Assert.Equal(excluded, Excluded);
        }
    }
}
