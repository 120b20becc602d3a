/*
 * Writes an XML workspace file next to the test binaries, and points the library's settings and
 * host environment variables at it. Tests pass list markup from the constants to Write, which
 * wraps it in an Executions folder of a project named Shop, next to fixed test cases. Saved and
 * SavedFolder then reload the file to check what the library wrote back. Each Write replaces the
 * previous file, so tests must run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using TOSCAContinuousIntegration.TOSCACIExecution.Properties;
using Xunit;

// The host API is one static instance, so test classes must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CIExecution.Tests
{
    /// <summary>
    /// Writes the workspace file that the library's settings point at, in the form of the host stand-in.
    /// </summary>
    internal static class TestWorkspace
    {
        public static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "Workspace.xml");

        public const string BuildRoot = "<TCFolder Name='Builds' PossibleContent='ExecutionList' ContinuousIntegrationBuildRootFolder='True' />";

        /// <summary>
        /// Has two execution types joined by a semicolon, an entry nested in a folder, and a
        /// disabled entry that reuses the Redeem voucher test case.
        /// </summary>
        public const string CheckoutList =
            "<ExecutionList Name='Checkout' ContinuousIntegration='True' ExecutionType='Smoke;Nightly' Env='QA' UniqueId='list-checkout'>" +
            "<ExecutionEntry Name='Pay by card' TestCase='Pay by card' UniqueId='entry-pay' />" +
            "<ExecutionEntryFolder Name='Vouchers'>" +
            "<ExecutionEntry Name='Redeem voucher' TestCase='Redeem voucher' UniqueId='entry-redeem' />" +
            "<ExecutionEntry Name='Old voucher' TestCase='Redeem voucher' Disabled='True' />" +
            "</ExecutionEntryFolder></ExecutionList>";

        public const string SearchList =
            "<ExecutionList Name='Search' ContinuousIntegration='True' ExecutionType='Nightly' Env='Prod' UniqueId='list-search'>" +
            "<ExecutionEntry Name='Find product' TestCase='Find product' /></ExecutionList>";

        /// <summary>
        /// Opts out with IncludeForSynchronization='False' and has no UniqueId.
        /// </summary>
        public const string ExcludedList =
            "<ExecutionList Name='Excluded' ContinuousIntegration='True' IncludeForSynchronization='False'><ExecutionEntry Name='y' /></ExecutionList>";

        private const string TestCases =
            "<TestCase Name='Pay by card'><TestStep Name='Enter card' Result='Passed'>" +
            "<TestStepValue Name='Number' ActionMode='Input' Value='4111' /></TestStep>" +
            "<TestStep Name='Check receipt' Result='Failed' /></TestCase>" +
            "<TestCase Name='Redeem voucher'><TestStep Name='Enter code' Result='Passed_with_Warning' /></TestCase>" +
            "<TestCase Name='Find product'><TestStep Name='Search' Result='Passed' /></TestCase>";

        /// <summary>
        /// Runs once when the assembly loads, so the paths and settings are in place before any
        /// test uses the library.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("TRICENTIS_HOME", AppContext.BaseDirectory);
            Environment.SetEnvironmentVariable("COMMANDER_HOME", AppContext.BaseDirectory);
            Settings.Default["WorkspacePath"] = FilePath;
            Settings.Default["MaxWaitForCheckout"] = 1;
        }

        /// <summary>
        /// A workspace whose project holds the given content inside an executions folder, and the test cases.
        /// </summary>
        public static void Write(string content, bool singleUser = true)
        {
            // The bool becomes 'True' or 'False', the same capitalisation the constants use.
            File.WriteAllText(FilePath, $"<Workspace SingleUser='{singleUser}'><Project Name='Shop'>" +
                $"<TCFolder Name='Executions' PossibleContent='ExecutionList'>{content}</TCFolder>{TestCases}</Project></Workspace>");
        }

        /// <summary>
        /// Parses the file again on every access, so it shows the latest write.
        /// </summary>
        public static XDocument Saved => XDocument.Load(FilePath);

        /// <summary>
        /// Single throws unless exactly one TCFolder has the name, so SavedFolder("Builds") fails
        /// if BuildRoot was written twice or not at all.
        /// </summary>
        public static XElement SavedFolder(string name) => Saved.Descendants("TCFolder").Single(f => (string)f.Attribute("Name") == name);
    }
}
