/*
 * Runs a test synchronously. The ExecuteTest overloads turn a string or no configuration into a
 * call to ExecuteTestWithXmlConfiguration, which parses it into a typed configuration, runs it
 * through ExecuteViaAPI with the factory's executor and serializes the typed result back to XML.
 * ExecuteViaAPI is static and is also used by the background executor. ApiLockObject lets only one
 * run through it at a time across all callers.
 */
using System;
using System.Reflection;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using TOSCAContinuousIntegration.TOSCACIExecution.TestConfiguration;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using TOSCAContinuousIntegration.TOSCACIExecution.Utils;
using TOSCAContinuousIntegration.TOSCACISharedLib.Extensions;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;
using Tricentis.TCAPI;
using Tricentis.TCAPIObjects.Objects;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  public class CITestExecutionController : AbstractCITestExecutionController
  {
    /// <summary>
    /// The factory's executor goes through the Executor setter, which throws if the factory yields
    /// null.
    /// </summary>
    public CITestExecutionController()
    {
      this.Executor = CIExecutionFactory.GetTestExecutor();
    }

    public override XmlDocument ExecuteTest(string resultType)
    {
      return ExecuteTestWithXmlConfiguration(resultType, null);
    }

    public static XmlDocument GetTestConfigurationDocument(string testConfiguration)
    {
      XmlDocument testConfigurationDocument = new XmlDocument();
      // Malformed text makes LoadXml throw an XmlException before any test starts.
      testConfigurationDocument.LoadXml(testConfiguration);
      return testConfigurationDocument;
    }

    public override XmlDocument ExecuteTest(string resultType, string testConfiguration)
    {
      XmlDocument testConfigurationDocument = GetTestConfigurationDocument(testConfiguration);

      return ExecuteTestWithXmlConfiguration(resultType, testConfigurationDocument);
    }

    public static AbstractCITestResultRootNode ExecuteViaAPI(string resultType, AbstractCITestConfigurationRootNode testConfigurationRoot, AbstractCITestExecutor executor)
    {
      lock (ApiLockObject)
      {
        try
        {
          // On success, the workspace and API are closed before the result is returned.
          executor.TestConfigurationRoot = testConfigurationRoot;
          TCWorkspace workspace = executor.InitializeAPIAndOpenWorkSpace();

          AbstractCITestResultRootNode testResult = executor.ExecuteCITest(resultType, workspace);

          executor.CloseWorkspaceAndAPI();
          return testResult;
        }
        catch (WorkspaceAlreadyInUseException e)
        {
          Logger.Error(MethodBase.GetCurrentMethod().DeclaringType, e.GetCompleteMessage());
          throw;
        }
        catch (Exception e)
        {
          Logger.Error(MethodBase.GetCurrentMethod().DeclaringType, e.GetCompleteMessage());
          executor.CloseWorkspaceAndAPI();
          throw;
        }
      }
    }

    public override XmlDocument ExecuteTestWithXmlConfiguration(string resultType, XmlDocument testConfiguration)
    {
      AbstractCITestConfigurationRootNode testConfigurationRoot;
      AbstractCITestResultRootNode testResultRootNode;

      try
      {
        testConfigurationRoot = CreateTestConfigurationFromXml(testConfiguration);
      }
      catch (Exception e)
      {
        Logger.Error(MethodBase.GetCurrentMethod().DeclaringType, e.GetCompleteMessage());
        throw;
      }

      testResultRootNode = ExecuteViaAPI(resultType, testConfigurationRoot, this.Executor);
      return CreateXmlFromTestResult(testResultRootNode);
    }

    /// <summary>
    /// Virtual so a subclass can parse into a different configuration root type;
    /// CreateTypedTestConfiguration helps such overrides.
    /// </summary>
    protected virtual AbstractCITestConfigurationRootNode CreateTestConfigurationFromXml(XmlDocument testConfiguration)
    {
      return Util.CreateTypedTestConfiguration<TestConfigurationRootNode>(testConfiguration);
    }

    protected T CreateTypedTestConfiguration<T>(XmlDocument testConfiguration) where T : AbstractCITestConfigurationRootNode
    {
      return Util.CreateTypedTestConfiguration<T>(testConfiguration);
    }

    /// <summary>
    /// Virtual hook for how the typed result becomes XML.
    /// </summary>
    protected virtual XmlDocument CreateXmlFromTestResult(AbstractCITestResultRootNode testResultRootNode)
    {
      return Util.CreateXmlFromTypedTestResult(testResultRootNode);
    }

    /// <summary>
    /// One shared object for all instances. It is a different object from
    /// CITestExecutor.ApiLockObject, which the licence handler locks.
    /// </summary>
    private static readonly object ApiLockObject = new object();

  }
}
