/*
 * Executor that runs an execution list entry by entry and passes a JUnit-typed XML result to an
 * XmlResultHandler after each run. ExecuteTest builds a test configuration from XML and hands it
 * to CITestExecutionController.ExecuteViaAPI, with this instance as executor, holding a license
 * around the call. It carries the ignore attribute, so the factory scan never selects it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution.Utils;
using TOSCAContinuousIntegration.TOSCACISharedLib.Extensions;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;
using TOSCAContinuousIntegration.TOSCACISharedLib.Utils;
using Tricentis.CI.CIBase;
using Tricentis.TCAPIObjects.Objects;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    [IgnoreOnCustomizationLoading]
    public class LocalEntryExecutor : CITestExecutor
    {
        private XmlResultHandler xmlResultHandler;

        public XmlDocument ResultDocument { get; private set; }

        public string ResultSaveLocation { get; private set; }

        /// <summary>
        /// The result file path goes to the XmlResultHandler, whose ResultFilePath later feeds
        /// ResultSaveLocation.
        /// </summary>
        public LocalEntryExecutor(string resultFilePath)
        {
            this.xmlResultHandler = new XmlResultHandler(resultFilePath);
        }

        protected override void ExecuteExecutionListOrTestMandate(ExecutionList execList)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Executing test...");

            // ToArray fixes the set of entries before the first one runs.
            foreach (var entry in ExecutionEntryGetter.GetEntriesForExecution(execList.Items).ToArray())
            {
                entry.Run();
                // The result is built from the whole list after every entry, not once at the end,
                // and then replaces ResultDocument.
                var resultDocument = Util.CreateXmlFromTypedTestResult(CreateResult(execList, Constants.JUnitResultType));

                this.ResultDocument = resultDocument;
                this.ResultSaveLocation = this.xmlResultHandler.ResultFilePath;

                this.xmlResultHandler.HandleResult(resultDocument);
            }
        }

        public void ExecuteTest(string resultType, XmlDocument testConfiguration)
        {
            // A license is requested only when a configuration is given, yet it is released in the
            // finally block on every path.
            if (testConfiguration != null)
            {
                CILicenseHandler.LicenseHandler.RequestLicense();
            }

            TestConfiguration.AbstractCITestConfigurationRootNode testConfig;
            try
            {
                testConfig = Util.CreateTestConfigurationFromXml(testConfiguration);
                CITestExecutionController.ExecuteViaAPI(resultType, testConfig, this);
            }
            catch (Exception e)
            {
                // Failures are logged with their complete message and then rethrown unchanged.
                Logger.Error(MethodInfo.GetCurrentMethod().DeclaringType, e.GetCompleteMessage());
                throw;
            }
            finally
            {
                CILicenseHandler.LicenseHandler.ReleaseLicense();
            }
        }
    }
}
