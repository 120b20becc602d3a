/*
 * Runs a continuous-integration test pass against a Tosca workspace through the TCAPI. It opens
 * the workspace under a process-wide lock and selects CI-flagged execution lists or their entries
 * according to the test configuration. It then assigns the enabled entries to a new test mandate
 * in a timestamped build folder, runs that mandate, and turns the outcome into either a JUnit tree
 * or a default result tree. ExecuteCITest drives the whole sequence and calls the other steps in a
 * fixed order. Every configuration lookup converts TestConfigurationRoot again, and a missing
 * configuration falls back to defaults: all CI-flagged lists, cleaning old results, and one
 * unsplit test suite. In a multi-user workspace, objects are checked out before changes and
 * checked in inside finally blocks, and CloseWorkspaceAndAPI must follow to release the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TOSCAContinuousIntegration.TOSCACIExecution.Extensions;
using TOSCAContinuousIntegration.TOSCACIExecution.TestConfiguration;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult.JUnit;
using TOSCAContinuousIntegration.TOSCACIExecution.Utils;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;
using Tricentis.TCAPI;
using Tricentis.TCAPIObjects;
using Tricentis.TCAPIObjects.Objects;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using Tricentis.Common;
using Tricentis.Common.Compliance;
using Tricentis.Common.Compliance.Settings;
using Tricentis.TCAPIHelper.Extensions;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    /// <summary>
    /// Most steps are protected virtual, so a subclass can replace a single step while
    /// ExecuteCITest keeps the order. The three configuration filters, the search-string builder
    /// and the validity check are not virtual.
    /// </summary>
    public class CITestExecutor : AbstractCITestExecutor
    {
        /// <summary>
        /// Static, so one lock is shared by every executor instance; opening and closing both take
        /// it, which stops one thread from creating or closing the TCAPI instance while another
        /// opens a workspace on it.
        /// </summary>
        public static readonly object ApiLockObject = new Object();

        /// <summary>
        /// A TCAPI instance left over from an earlier run is reused only when it has no open
        /// workspace; an open one raises WorkspaceAlreadyInUseException instead of being taken
        /// over. Otherwise a new instance is created in MobileOrRuntimeOnly license mode. The
        /// workspace is opened with WorkspacePath, LoginName, LoginPassword and LogLevel, and it
        /// stays open until CloseWorkspaceAndAPI is called.
        /// </summary>
        public override TCWorkspace InitializeAPIAndOpenWorkSpace()
        {
            Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Getting license...");
            lock (ApiLockObject)
            {
                TCAPI tcapi = TCAPI.Instance;
                if (tcapi == null)
                {
                    tcapi = TCAPI.CreateInstance(TCAPILicenseMode.MobileOrRuntimeOnly);
                }
                else if (tcapi.IsWorkspaceOpen)
                {
                    throw new Exceptions.WorkspaceAlreadyInUseException("Workspace is already open!");
                }
                Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Opening workspace: " + WorkspacePath);
                var workspace = tcapi.OpenWorkspace(WorkspacePath, LoginName, LoginPassword, LogLevel);
                Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Workspace has been opened.");
                return workspace;
            }
        }

        /// <summary>
        /// Works in two phases, each closed by its own finally block. Phase one finds the build
        /// root folder, selects the objects, creates the mandate, optionally clears old logs and
        /// fills the mandate. Phase two runs the mandate and builds the result. If phase one fails,
        /// everything is still checked in and the exception propagates, so no run starts. The
        /// returned node is whatever CreateResult produces for resultType.
        /// </summary>
        public override AbstractCITestResultRootNode ExecuteCITest(string resultType, TCWorkspace workspace)
        {
            Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Executing CI Test...");
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Getting project...");
            TCProject project = workspace.GetProject();
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Project found: " + project.DisplayedName);

            ExecutionList executionList = null;
            AbstractCITestResultRootNode result = null;

            // A multi-user workspace is updated before any search, so selection sees the current
            // state; this step and every checkout and check-in below are skipped for single-user
            // workspaces.
            if (!workspace.IsSingleUser)
            {
                UpdateWorkspace(workspace);
            }

            try
            {
                TCFolder ciBuildRootFolder = GetCIBuildRootFolder(project);

                List<TCObject> executeableObjects = GetExecutionObjectsForCurrentExecution(project);

                executionList = CreateCIExecutionListOrTestMandate(workspace, ciBuildRootFolder);

                // The selected execution lists are checked out before their entries are assigned
                // to the mandate, which changes them.
                if (!workspace.IsSingleUser)
                {
                    CheckoutExecutionListsForExecutionItems(executeableObjects);
                }

                // Cleaning defaults to true when there is no configuration. Only selected objects
                // that are ExecutionList are cleared, so entries picked individually by ID leave
                // their lists' logs untouched. A log that merges from other logs also has its
                // auto-merge list cleared, through a task named by string.
                if (Utils.Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot)?.CleanOldResults ?? true)
                {
                    foreach (ExecutionList executionListEntry in executeableObjects.OfType<ExecutionList>())
                    {
                        if (executionListEntry.ActualExecutionLog != null)
                        {
                            executionListEntry.ActualExecutionLog.ClearLog(MsgBoxResult_YesNo.Yes);
                            if (executionListEntry.ActualExecutionLog.MergeFrom.Any())
                            {
                                executionListEntry.ActualExecutionLog.ExecuteTask("Tricentis.TCCore.BusinessObjects.Tasks.ClearAutoMergeListTask");
                            }
                        }
                    }
                }

                BuildExecutionListOrTestMandateContent(executionList, project, executeableObjects);
            }
            finally
            {
                // Runs even when selection or assignment throws, so the folder, mandate and lists
                // checked out above are not left checked out. The original exception then
                // continues past this block.
                if (!workspace.IsSingleUser)
                {
                    workspace.CheckInAll("Executionlists and Entries have been assigned to TestMandate.");
                }
            }

            // The check-in above also released the new mandate, so it is checked out again before
            // it is run.
            if (!workspace.IsSingleUser)
            {
                CheckoutExecutionList(executionList);
            }

            try
            {
                ExecuteExecutionListOrTestMandate(executionList);

                result = CreateResult(executionList, resultType);
            }
            finally
            {
                // Saving and check-in happen even if the run or result creation throws, so
                // whatever the run changed is saved. executionList is set by this point, because
                // any failure in phase one leaves the method earlier.
                SaveWorkspace(workspace);

                if (!workspace.IsSingleUser)
                {
                    workspace.CheckInAll("TestMandate executed in folder " + executionList.ParentFolder.Name);
                }
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "CI Test finished.");
            return result;
        }

        /// <summary>
        /// Overridable hook that starts the mandate; the base version only calls Run and returns
        /// when Run returns.
        /// </summary>
        protected virtual void ExecuteExecutionListOrTestMandate(ExecutionList execList)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Executing test...");
            execList.Run();
        }

        /// <summary>
        /// The order of checks decides which message the user sees: an empty selection is reported
        /// before the mandate type is checked, and a selection whose entries are all disabled gets
        /// its own message. Example: one selected list with three entries, two of them disabled,
        /// assigns a single entry; if all three are disabled, the second CIException is thrown and
        /// nothing is assigned.
        /// </summary>
        protected virtual void BuildExecutionListOrTestMandateContent(ExecutionList testMandate, TCProject project, List<TCObject> executeableobjects)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Assigning the found ExecutionLists to TestMandate...");

            if (!executeableobjects.Any())
            {
                throw new Exceptions.CIException("No ExecutionLists found for current execution.");
            }

            if (!testMandate.IsMandate)
            {
                throw new ArgumentException("The given object is not a TestMandate", "testMandate");
            }

            // Filtering disabled ExecutionEntries.
            List<TCObject> listWithEnabledEntries = FilterDisabledExecutionEntries(executeableobjects);

            if (!listWithEnabledEntries.Any())
            {
                throw new Exceptions.CIException("No enabled ExecutionListEntries found for current execution.");
            }

            testMandate.AssignTestMandate(listWithEnabledEntries);

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Assignment to TestMandate finished.");
        }

        /// <summary>
        /// Returns an empty list for any object that is neither an ExecutionList nor an enabled
        /// ExecutionEntry. A disabled entry fails the first condition and falls into the else
        /// branch, where the ExecutionList test also fails, so it yields nothing rather than being
        /// treated as a list.
        /// </summary>
        protected virtual List<TCObject> GetListWithEnabledEntries(TCObject executeableObject)
        {
            List<TCObject> listWithEnabledEntries = new List<TCObject>();

            // Checks if the given object is an ExecutionEntry and adds it to the ExecuteableList if it is not disabled
            // and its parentFolder is not disabled.
            if (executeableObject is ExecutionEntry execListEntry && IsValidExecutionListItem(execListEntry))
            {
                listWithEnabledEntries.Add(executeableObject);
            }
            else
            {
                // The given object is an ExecutionList.
                // Collects all ExecutionListEntries which are not disabled and adds them
                // to a new list if their parent folder is not disabled.
                if (executeableObject is ExecutionList execList)
                {
                    // Null items are skipped before the enabled test, so they cannot throw inside
                    // IsValidExecutionListItem.
                    foreach (ExecutionEntry entry in execList.AllExecutionEntries)
                    {
                        if (entry != null && IsValidExecutionListItem(entry))
                        {
                            listWithEnabledEntries.Add(entry);
                        }
                    }
                }
            }
            return listWithEnabledEntries;
        }
        /// <summary>
        /// An item counts as runnable only when neither it nor any parent is disabled, so an
        /// enabled entry inside a disabled folder is left out.
        /// </summary>
        private static bool IsValidExecutionListItem(ExecutionListItem e)
        {
            return !e.Disabled && !e.AnyParentDisabled;
        }

        /// <summary>
        /// Flattens the selection: each list is replaced by its enabled entries, so the returned
        /// list holds only ExecutionEntry objects, in first-seen order.
        /// </summary>
        protected virtual List<TCObject> FilterDisabledExecutionEntries(List<TCObject> executeableobjects)
        {
            List<TCObject> listWithEnabledEntries = new List<TCObject>();

            // Checks if the given object(s) is (are) an ExecutionEntry and adds it to the ExecuteableList
            // if it is not disabled and its parentFolder is not disabled.
            foreach (TCObject item in executeableobjects)
            {
                listWithEnabledEntries.AddRange(GetListWithEnabledEntries(item));
            }

            // An entry chosen more than once, by several filters or through its list, runs once.
            return listWithEnabledEntries.Distinct().ToList();
        }

        /// <summary>
        /// Each of the three filters returns null when its setting is not configured, and the whole
        /// CI-flagged set runs only when all three are null. Once any filter is configured, only
        /// what the filters found is used. For example, a type filter that matches nothing, with no
        /// other filter set, gives an empty list, which BuildExecutionListOrTestMandateContent then
        /// rejects.
        /// </summary>
        protected virtual List<TCObject> GetExecutionObjectsForCurrentExecution(TCProject project)
        {
            List<TCObject> executionLists = GetAllCIExecutionLists(project);

            // Executiontype, a custom property of an executionlist, indicates the type of test and its execution.
            List<TCObject> listWithMatchingType = GetCIExecutionListsWithMatchingType(executionLists);

            // Surrogate Id, a custom property of an executionlist or entry, indicates an unique Id for selectively
            // execution of a specific executionlist or entry.
            List<TCObject> entriesWithMatchingId = GetCIExecutionListsAndEntriesWithMatchingId(executionLists);

            // CI Properties, a custom property of an executionlist, indicates a full executionlist or
            // multiple executionlists to be found by a list of custom properties.
            List<TCObject> entriesWithMatchingProperties = GetExecutionListsWithMatchingProperties(executionLists);

            if (listWithMatchingType == null && entriesWithMatchingId == null && entriesWithMatchingProperties == null)
            {
                Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Using all CI flagged ExecutionLists...");
                return executionLists;
            }

            // The three results are concatenated without removing duplicates; each enabled entry is
            // taken once when FilterDisabledExecutionEntries collects them.
            List<TCObject> executeableobjects = new List<TCObject>();

            if (listWithMatchingType != null && listWithMatchingType.Count != 0)
            {
                Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Using ExecutionLists found by matching type...");
                executeableobjects.AddRange(listWithMatchingType);
            }

            if (entriesWithMatchingId != null && entriesWithMatchingId.Count != 0)
            {
                Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Using ExeuctionLists and Entries found by ID...");
                executeableobjects.AddRange(entriesWithMatchingId);
            }

            if (entriesWithMatchingProperties != null && entriesWithMatchingProperties.Count != 0)
            {
                Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Using ExeuctionLists and Entries found by custom properties...");
                executeableobjects.AddRange(entriesWithMatchingProperties);
            }

            return executeableobjects;
        }

        /// <summary>
        /// Throws instead of returning an empty list, so callers always get at least one object.
        /// Only ExecutionList results are logged by name, while the logged count covers every
        /// object the query returned.
        /// </summary>
        protected virtual List<TCObject> GetAllCIExecutionLists(TCProject project)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Searching for specified ContinuousIntegration ExecutionLists...");
            List<TCObject> result = project.Search(Constants.TqlCiFlaggedExecutionLists);
            if (!result.Any())
            {
                throw new CIException("Failed to identify any ContinuousIntegration ExecutionLists!");
            }

            foreach (ExecutionList item in result.OfType<ExecutionList>())
            {

                Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "ContinuousIntegration tagged ExecutionList found: " + item.Name);
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Number of ExecutionLists found: " + result.Count);
            return result;
        }

        /// <summary>
        /// Returns null when no custom properties are configured, but throws when they are
        /// configured and no list matches, so an empty list never comes back from here.
        /// </summary>
        protected List<TCObject> GetExecutionListsWithMatchingProperties(List<TCObject> executionLists)
        {
            TestConfigurationRootNode testConfiguration = Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot);

            if (testConfiguration?.CustomProperties == null || testConfiguration.CustomProperties.Count == 0)
            {
                return null;
            }

            string searchString = CreateCustomPropertiesSearchString(testConfiguration.CustomProperties);

            Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Searching for executionlists with matching custom properties...");
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Using the following searchstring: " + searchString);

            // Each candidate list is searched with a query anchored on itself, and a list matches
            // when that search returns exactly one object; Distinct drops a list that appears more
            // than once in the input.
            var validProperties = executionLists.Where(executionList => executionList.Search(searchString).Count == 1).Distinct().ToArray();
            if (!validProperties.Any())
            {
                throw new Exceptions.CIException("No Executionlist found, that matches all custom properties!");
            }

            Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Found executionlists: " + string.Join(";", validProperties.Select(list => list.DisplayedName)));

            return validProperties.ToList();
        }

        /// <summary>
        /// Joins all conditions with AND inside one bracket, quoting the values and using the names
        /// as given. For properties Stage=QA and Team=Web the result is -&gt;SELF[Stage=="QA" AND
        /// Team=="Web"]. A property with a blank name or value aborts with a CIException. The
        /// caller passes only a non-empty list; an empty one would produce just the closing
        /// bracket.
        /// </summary>
        private static string CreateCustomPropertiesSearchString(List<CustomProperty> customProperties)
        {
            StringBuilder searchStringBuilder = new StringBuilder();
            bool firstLoop = true;
            foreach (CustomProperty conditions in customProperties)
            {
                if (firstLoop)
                {
                    searchStringBuilder.Append("->SELF[");
                }
                else
                {
                    searchStringBuilder.Append(" AND ");
                }

                if (String.IsNullOrWhiteSpace(conditions.Name) || String.IsNullOrWhiteSpace(conditions.Value))
                {
                    throw new Exceptions.CIException("Invalid configuration: Value or name of custom property not provided!");
                }

                searchStringBuilder.Append(conditions.Name + "==\"" + conditions.Value + "\"");
                firstLoop = false;
            }

            searchStringBuilder.Append("]");
            return searchStringBuilder.ToString();
        }

        /// <summary>
        /// Each configured ID yields at most one object: lists are tried in order and the first
        /// that reports a match wins, so an ID found in several lists runs only from the first. An
        /// ID with no match throws unless IgnoreNonMatchingIds is set. Skipped IDs can leave an
        /// empty list, which is returned instead of null. Example: IDs A and B with ignoring on, A
        /// in the second list and B nowhere, returns just A's match.
        /// </summary>
        protected List<TCObject> GetCIExecutionListsAndEntriesWithMatchingId(List<TCObject> executionLists)
        {
            List<TCObject> entriesWithMatchingId = new List<TCObject>();

            TestConfigurationRootNode testConfiguration = Utils.Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot);
            if (testConfiguration == null || testConfiguration.SurrogateIds == null || testConfiguration.SurrogateIds.Count == 0)
            {
                return null;
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Searching for CI ExecutionLists and entries by ID...");
            foreach (string id in testConfiguration.SurrogateIds)
            {
                bool objectFound = false;

                foreach (ExecutionList executionList in executionLists.OfType<ExecutionList>())
                {
                    if (executionList.TryGetMatchingExecutionListOrEntry(id, out TCObject matchingObject))
                    {
                        entriesWithMatchingId.Add(matchingObject);
                        objectFound = true;
                        break;
                    }
                }

                if (!objectFound && !testConfiguration.IgnoreNonMatchingIds)
                {
                    throw new Exceptions.CIException("ExecutionEntry or ExecutionList could not be found for Id: " + id + "!");
                }
            }
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Number of objects found by ID: " + entriesWithMatchingId.Count);

            return entriesWithMatchingId;
        }

        /// <summary>
        /// Returns null when no execution types are configured. Otherwise it returns every item
        /// that HasExecutionType reports for any configured type, possibly an empty list, which is
        /// not treated as an error here.
        /// </summary>
        protected List<TCObject> GetCIExecutionListsWithMatchingType(List<TCObject> itemsToExecute)
        {
            TestConfigurationRootNode testConfiguration = Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot);
            if (testConfiguration == null || testConfiguration.ExecutionTypes == null || testConfiguration.ExecutionTypes.Count == 0)
            {
                return null;
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Searching for CI ExecutionLists with matching type...");

            List<string> executionTypes = testConfiguration.ExecutionTypes;
            List<TCObject> objectsFromListWithMatchingTypes = new List<TCObject>();

            // A list is added once for each configured type it has; its entries are taken once
            // when FilterDisabledExecutionEntries collects them.
            foreach (string executionType in executionTypes)
            {
                objectsFromListWithMatchingTypes.AddRange(itemsToExecute.Where(item => item.HasExecutionType(executionType)));
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Number of ExecutionLists with matching type found: " +
                                                                        objectsFromListWithMatchingTypes.Count);
            return objectsFromListWithMatchingTypes;
        }

        /// <summary>
        /// One timestamp feeds both the folder name and the default mandate name, so a
        /// default-named folder and its mandate carry the same stamp. In a multi-user workspace the
        /// root folder is checked out first so a folder can be created in it. Rights are checked on
        /// the root before anything is created there, and again on the new folder before the
        /// mandate is placed in it.
        /// </summary>
        protected virtual ExecutionList CreateCIExecutionListOrTestMandate(TCWorkspace workspace, TCFolder ciBuildRootFolder)
        {
            string timestamp = Util.GetTimeStamp();

            if (!workspace.IsSingleUser)
            {
                CheckoutFolder(ciBuildRootFolder, workspace);
            }

            if (!HasChangeRights(ciBuildRootFolder))
            {
                throw new CIException("CI Integration is not allowed to change content of ContinuousIntegrationBuildRootFolder!");
            }

            TCFolder ciBuildFolder = CreateCIBuildFolder(workspace, ciBuildRootFolder, timestamp);
            string testMandateName = GetTestMandateName(timestamp);

            if (!HasChangeRights(ciBuildFolder))
            {
                throw new CIException("CI Integration is not allowed to change content of CI build folder!");
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Creating TestMandate...");
            ExecutionList ciTestMandate = ciBuildFolder.CreateTestMandate();
            ciTestMandate.Name = testMandateName;
            // A configured mandate name carries no timestamp and repeats on every run;
            // EnsureUniqueName is applied to both the folder and the mandate.
            ciTestMandate.EnsureUniqueName();

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "TestMandate created: " + testMandateName);
            return ciTestMandate;
        }

        protected virtual TCFolder CreateCIBuildFolder(TCWorkspace workspace, TCFolder ciBuildRootFolder, string timestamp)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Creating CI build folder...");
            string ciBuildFolderName = GetBuildFolderName(timestamp);
            TCFolder ciBuildFolder = ciBuildRootFolder.CreateFolder();
            ciBuildFolder.Name = ciBuildFolderName;
            ciBuildFolder.EnsureUniqueName();

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Folder created: " + ciBuildFolderName);
            return ciBuildFolder;
        }

        /// <summary>
        /// Example: with TestMandateName Nightly the mandate is called Nightly on every run;
        /// without it, timestamp T gives BuildT.
        /// </summary>
        protected virtual string GetTestMandateName(string timestamp)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Retrieving TestMandate name...");
            TestConfigurationRootNode testConfiguration = Utils.Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot);

            string testMandateName;
            if (testConfiguration != null && !string.IsNullOrEmpty(testConfiguration.TestMandateName))
            {
                testMandateName = testConfiguration.TestMandateName;
            }
            else
            {
                testMandateName = "Build" + timestamp;
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "TestMandate name: " + testMandateName);
            return testMandateName;
        }

        /// <summary>
        /// The folder name is built from the configured TestMandateName with the timestamp always
        /// appended: Nightly with timestamp T gives NightlyT, and no name gives BuildT, the same
        /// text as the default mandate name.
        /// </summary>
        protected virtual string GetBuildFolderName(string timestamp)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Retrieving build folder name...");
            TestConfigurationRootNode testConfiguration = Utils.Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot);

            string buildFolderName;
            if (testConfiguration != null && !string.IsNullOrEmpty(testConfiguration.TestMandateName))
            {
                buildFolderName = testConfiguration.TestMandateName + timestamp;
            }
            else
            {
                buildFolderName = "Build" + timestamp;
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Build folder name: " + buildFolderName);
            return buildFolderName;
        }

        #region CI Folder
        /// <summary>
        /// A configured BuildRootFolder name narrows the search to viewable folders that can hold
        /// ExecutionLists and whose ContinuousIntegrationBuildRootFolder property matches that
        /// name. Without a name, the shared CI-flagged folder query is used. Either way exactly one
        /// folder must match: none or several throws, so the cast to TCFolder only ever sees a
        /// single hit.
        /// </summary>
        protected virtual TCFolder GetCIBuildRootFolder(TCProject project)
        {
            TestConfigurationRootNode testConfiguration = Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot);
            var folderName = testConfiguration?.BuildRootFolder;

            List<TCObject> ciBuildFolderSearchResult;
            if (!string.IsNullOrEmpty(folderName))
            {
                Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Searching for BuildRootFolder ' " + folderName + " '...");

                ciBuildFolderSearchResult = project.Search("=>SUBPARTS:TCFolder[(PossibleContent=?\"ExecutionList\") AND (ContinuousIntegrationBuildRootFolder=i=\"" +
                                                               folderName + "\") AND (IsViewingAllowed=i=\"true\")]");
            }
            else
            {
                Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Searching for BuildRootFolder...");

                ciBuildFolderSearchResult = project.Search(Constants.TqlCiFlaggedBuildRootFolder);
            }

            if (!ciBuildFolderSearchResult.Any())
            {
                throw new CIException(Constants.NoCIBuildRootFolderFound);
            }

            if (ciBuildFolderSearchResult.Count() > 1)
            {
                throw new CIException(Constants.MoreThanOneFolderFound + String.Format(" Number of found BuildRootFolders: {0}", ciBuildFolderSearchResult.Count()));
            }

            TCFolder ciBuildRootFolder = (TCFolder)ciBuildFolderSearchResult.Single();

            Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Single ContinuousIntegrationBuildRootFolder found: " + ciBuildRootFolder.DisplayedName);
            return ciBuildRootFolder;
        }
        #endregion

        #region JUNIT Result
        /// <summary>
        /// Any resultType other than the JUnit constant, compared ignoring case, produces the
        /// default result, and so does null. The default status starts as passed and turns to
        /// failed when the mandate's log counts any failed or not-executed test case; for example,
        /// 10 cases with 0 failed and 1 not executed give failed. The as-cast check guards against
        /// overrides of CreateDefaultTestResult that return another node type.
        /// </summary>
        protected virtual AbstractCITestResultRootNode CreateResult(TCObject testObject, string resultType)
        {
            AbstractCITestResultRootNode result;

            if (resultType != null && resultType.Equals(Constants.JUnitResultType, StringComparison.CurrentCultureIgnoreCase))
            {
                result = CreateJUnitTestResult(testObject);
            }
            else
            {
                TestResultRootNode defaultResult = CreateDefaultTestResult(testObject) as TestResultRootNode;
                if (defaultResult == null)
                {
                    throw new Exceptions.CIException("Object is not an TestResultRootNode. Executionstate node could note be created.");
                }

                defaultResult.Status = Constants.ExecutionPassed;

                if (defaultResult.TestMandate.ExecutionLog.NumberOfTestCasesFailed > 0 ||
                    defaultResult.TestMandate.ExecutionLog.NumberOfTestCasesNotExecuted > 0)
                {
                    defaultResult.Status = Constants.ExecutionFailed;
                }

                result = defaultResult;
            }

            return result;
        }

        /// <summary>
        /// With splitting on, the extension method returns several suites and all of them are
        /// added; otherwise a single suite is built. Both paths receive the root node and a package
        /// name that is null when no configuration exists.
        /// </summary>
        protected virtual AbstractCITestResultRootNode CreateJUnitTestResult(TCObject testObject)
        {
            if (!(testObject is ExecutionList executionResult))
            {
                throw new Exceptions.CIException("Object is not an ExecutionList or Testmandate. Test result could not be created.");
            }

            Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Creating junit test result...");

            JUnitRootNode testExecutionResult = new JUnitRootNode();

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Collecting TestMandate Information...");
            JUnitTestSuitesNode testsuites = new JUnitTestSuitesNode();

            if (GetSplitTestSuites())
            {
                var testsuite = executionResult.CreateJUnitTestSuiteNodes(testExecutionResult, GetPackageName());
                testsuites.TestSuite.AddRange(testsuite);
            }
            else
            {
                JUnitTestSuiteNode testsuite = executionResult.CreateJUnitTestSuiteNode(testExecutionResult, GetPackageName());
                testsuites.TestSuite.Add(testsuite);
            }

            testExecutionResult.TestSuites = testsuites;
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Test result has been created.");
            return testExecutionResult;
        }

        /// <summary>
        /// A missing configuration means one unsplit suite.
        /// </summary>
        protected virtual bool GetSplitTestSuites()
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Retrieving SplitTestSuites...");

            TestConfigurationRootNode testConfiguration = Utils.Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot);
            if (testConfiguration == null)
            {
                return false;
            }

            bool splitTestSuites = testConfiguration.SplitTestsuites;

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "SplitTestSuites: " + splitTestSuites);
            return splitTestSuites;
        }

        /// <summary>
        /// Returns null when there is no configuration, and the log line then shows an empty name.
        /// </summary>
        protected virtual string GetPackageName()
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Retrieving Package name...");
            string packageName = Utils.Util.ConvertTestConfiguration<TestConfigurationRootNode>(TestConfigurationRoot)?.PackageName;

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Package name: " + packageName);
            return packageName;
        }
        #endregion

        #region CI result
        /// <summary>
        /// Builds the tree in order: the mandate node is created first and then receives the
        /// execution log and the per-entry logs. The ExecutionList type check matches the one in
        /// CreateJUnitTestResult.
        /// </summary>
        protected virtual AbstractCITestResultRootNode CreateDefaultTestResult(TCObject testObject)
        {
            if (!(testObject is ExecutionList executionResult))
            {
                throw new Exceptions.CIException("Object is not an ExecutionList or Testmandate. Test result could not be created.");
            }

            Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Creating test result...");

            TestResultRootNode testExecutionResult = new TestResultRootNode();

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Collecting TestMandate Information...");
            TestMandateNode testMandateNode = executionResult.CreateTestMandateNode(testExecutionResult);

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Collecting ExecutionLog Information...");
            executionResult.CreateExecutionLog(testMandateNode);

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Collecting ExecutionEntry/TestCase/ExecutionTestCaseLog Information...");
            executionResult.CreateExecutionEntryLogs(testMandateNode);

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Test result has been created.");
            return testExecutionResult;
        }
        #endregion

        #region CloseWorkspace
        /// <summary>
        /// Takes the same lock as InitializeAPIAndOpenWorkSpace. With no instance it returns at
        /// once, and the closing log line is then not written. An active workspace is closed before
        /// the instance itself is closed.
        /// </summary>
        public override void CloseWorkspaceAndAPI()
        {
            Logger.Info(MethodInfo.GetCurrentMethod().DeclaringType, "Closing workspace and restoring license...");
            lock (ApiLockObject)
            {
                if (TCAPI.Instance is null)
                {
                    return;
                }

                if (TCAPI.Instance.ActiveWorkspace != null)
                {
                    TCAPI.Instance.CloseWorkspace();
                }

                TCAPI.CloseInstance();
            }

            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Workspace closed and license restored.");
        }
        #endregion
    }
}
