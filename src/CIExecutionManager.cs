/*
 * Runs a test synchronously through the controller the factory supplies, returning the XML result,
 * and frees the licence after each run even when the controller throws.
 */
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using TOSCAContinuousIntegration.TOSCACISharedLib;
using System.Xml;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  public class CIExecutionManager
  {
    private readonly AbstractCITestExecutionController controller;

    public CIExecutionManager()
    {
      CIExecutionFactory.RegisterAssemblyLoader();

      this.controller = CIExecutionFactory.GetTestExecutionController();
    }

    /// <summary>
    /// No licence is requested here before running; the finally releases one only if the handler
    /// has one cached.
    /// </summary>
    public XmlDocument ExecuteTest(string resultType)
    {
      try
      {
        return this.controller.ExecuteTest(resultType);
      }
      finally
      {
        CILicenseHandler.LicenseHandler.ReleaseLicense();
      }
    }

    public XmlDocument ExecuteTest(string resultType, string testConfiguration)
    {
      // Requested before the try, so a failed request throws without running the test or reaching
      // the release.
      CILicenseHandler.LicenseHandler.RequestLicense();
      
      try
      {
        return this.controller.ExecuteTest(resultType, testConfiguration);
      }
      finally
      {
        CILicenseHandler.LicenseHandler.ReleaseLicense();
      }
    }

    public XmlDocument ExecuteTestWithXmlConfiguration(string resultType, XmlDocument testConfiguration)
    {
      CILicenseHandler.LicenseHandler.RequestLicense();

      try
      {
        return this.controller.ExecuteTestWithXmlConfiguration(resultType, testConfiguration);
      }
      finally
      {
        CILicenseHandler.LicenseHandler.ReleaseLicense();
      }
    }
  }
}
