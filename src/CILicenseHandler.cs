/*
 * Holds at most one ToscaCIProfessional licence at a time through a lazily created singleton.
 * Construction needs the TRICENTIS_HOME folder and builds a compliance manager from the TCAPI
 * meta-settings path and an XSD under that folder. RequestLicense caches the licence it obtains,
 * and ReleaseLicense returns and forgets it. Compliance failures surface as CIException.
 */
using System;
using System.IO;
using Tricentis.Common.Compliance;
using Tricentis.Common.Compliance.Common.Exceptions;
using Tricentis.Common.Compliance.Common.Factories;
using Tricentis.Common.Compliance.Common.Factories.Interfaces;
using Tricentis.Common.Compliance.ComplianceModel.Interfaces;
using Tricentis.Common.Compliance.Settings.Factories;
using Tricentis.TCAPI;
using Tricentis.TCAPIObjects;
using Tricentis.TCAPIObjects.Objects;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  internal class CILicenseHandler : ICILicenseHandler
  {
    /// <summary>
    /// Read once when the type initializes; a later change to the variable is not seen.
    /// </summary>
    private static readonly string TricentisHome = Environment.GetEnvironmentVariable("TRICENTIS_HOME");
    private const string TOSCACI = "ToscaCIProfessional";
    private readonly string metaSettingsXsdPath = TricentisHome + @"\dll\Settings\XSD\MetaSettings.xsd";
    private static CILicenseHandler ciLicenseHandler;
    private ILicense cachedLicense;
    private readonly IComplianceManager licenseManager;

    private CILicenseHandler()
    {
      if (Directory.Exists(TricentisHome))
      {
        try
        {
          licenseManager = new ComplianceManagerSettingsFactory(MetaSettingsPath, this.metaSettingsXsdPath)
            .GetComplianceManager();
        }
        catch (ComplianceException e)
        {
          throw new CIException(e.Message, e);
        }
      }
      else
      {
        throw new Exception("ComplianceManager call on machine with no meta-settings");
      }
    }

    internal static CILicenseHandler LicenseHandler
    {
      // Created on first access; if the constructor throws, the field stays null and the next
      // access tries again.
      get { return ciLicenseHandler ?? (ciLicenseHandler = new CILicenseHandler()); }
    }

    private static string MetaSettingsPath
    {
      // A TCAPI instance in continuous-integration licence mode is created under the API lock when
      // none exists yet.
      get
      {
        lock (CITestExecutor.ApiLockObject)
        {
          if (TCAPI.Instance == null)
          {
            return TCAPI.CreateInstance(TCAPILicenseMode.ContinuousIntegration).MetaSettingsPath;
          }
        }

        return TCAPI.Instance.MetaSettingsPath;
      }
    }

    /// <summary>
    /// No-op when nothing was requested. The cached licence is dropped after release, so a later
    /// RequestLicense requests again.
    /// </summary>
    public void ReleaseLicense()
    {
      if (cachedLicense == null)
        return;

      try
      {
        licenseManager.Release(cachedLicense);
        // Cleared only after a successful release, so after a failure the licence stays cached and
        // another release can retry.
        cachedLicense = null;
      }
      catch (ComplianceException e)
      {
        throw new CIException(e.Message, e);
      }
    }

    internal void RequestLicense()
    {
      if (cachedLicense != null) return;

      try
      {
        cachedLicense = licenseManager.Request(TOSCACI);
      }
      catch (ComplianceException e)
      {
        throw new CIException(e.Message, e);
      }
    }
  }
}
