// Stand-in for the host program's API entry point: one static instance that opens a workspace
// kept in an XML file (see shared/host-stand-in.md). Licensing of the real API is not rebuilt.
using Tricentis.TCAPIObjects.Objects;

namespace Tricentis.TCAPI
{
    public enum TCAPILicenseMode
    {
        MobileOrRuntimeOnly,
        ContinuousIntegration
    }

    public class TCAPI
    {
        public static TCAPI Instance { get; private set; }

        public TCWorkspace ActiveWorkspace { get; private set; }

        public bool IsWorkspaceOpen => ActiveWorkspace != null;

        public string MetaSettingsPath => System.IO.Path.Combine(System.AppContext.BaseDirectory, "MetaSettings.xml");

        public static TCAPI CreateInstance(TCAPILicenseMode licenseMode)
        {
            return Instance = new TCAPI();
        }

        public static void CloseInstance()
        {
            Instance = null;
        }

        public TCWorkspace OpenWorkspace(string path, string login, string password, int logLevel)
        {
            return ActiveWorkspace = new TCWorkspace(path, login);
        }

        /// <summary>Drops the workspace without saving it.</summary>
        public void CloseWorkspace()
        {
            ActiveWorkspace = null;
        }
    }
}
