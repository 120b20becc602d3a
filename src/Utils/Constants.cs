/*
 * Shared string constants: execution result labels, two query strings that find CI-flagged
 * execution lists and build root folders, a result-type key, and error messages about build root
 * folders.
 */
namespace TOSCAContinuousIntegration.TOSCACIExecution.Utils
{
    public static class Constants
    {
        public const string ExecutionPassed = "Passed";
        public const string ExecutionFailed = "Failed";
        public const string ExecutionSkipped = "Skipped";
        /// <summary>
        /// Selects ExecutionList subparts whose ContinuousIntegration and IsViewingAllowed
        /// properties both compare to "true". The concatenation is resolved at compile time, so the
        /// field stays a const.
        /// </summary>
        public const string TqlCiFlaggedExecutionLists = "=>SUBPARTS:ExecutionList[" + 
            "(ContinuousIntegration=i=\"true\") AND " +
            "(IsViewingAllowed=i=\"true\")]";
        /// <summary>
        /// Same filtering as the list query, but for TCFolder subparts that may hold execution
        /// lists and are flagged as a ContinuousIntegrationBuildRootFolder.
        /// </summary>
        public const string TqlCiFlaggedBuildRootFolder = "=>SUBPARTS:TCFolder[" +
            "(PossibleContent=?\"ExecutionList\") AND " +
            "(ContinuousIntegrationBuildRootFolder=i=\"true\") AND " +
            "(IsViewingAllowed=i=\"true\")]";
        public const string JUnitResultType = "junit";
        public const string NoCIBuildRootFolderFound = "No ContinuousIntegrationBuildRootFolder found in project! Please flag at least one ExecutionListFolder with the custom property 'ContinuousIntegrationBuildRootFolder' and the value 'True', or define a BuildRootFolder within you 'TestConfig.xml'.";
        public const string MoreThanOneFolderFound = "More than one matching BuildRootFolder found!";
    }
}
