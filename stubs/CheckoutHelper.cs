// Stand-in for the host maker's API helper library: checkout with a timeout, workspace update and
// unique names (shared/host-stand-in.md).
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Tricentis.TCAPIObjects.Objects;

namespace Tricentis.TCAPIHelper
{
    /// <summary>What the helper logs to.</summary>
    public interface ILogger
    {
        void Info(string message);
    }

    public class CheckoutHelper
    {
        private readonly ILogger logger;
        private readonly Func<string, Exception> exceptionFactory;

        public CheckoutHelper(ILogger logger, Func<string, Exception> exceptionFactory)
        {
            this.logger = logger;
            this.exceptionFactory = exceptionFactory;
        }

        /// <summary>
        /// Returns once the login holds the folder, checking it out where it can; otherwise updates
        /// and tries again until the seconds have passed, then throws the factory's exception.
        /// </summary>
        public void TryCheckoutWithTimeout(TCFolder folder, TCWorkspace workspace, int seconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!folder.IsCheckedOutByMe)
            {
                if (folder.IsTaskApplicable("Checkout"))
                {
                    folder.Checkout();
                    logger.Info("Checked out folder " + folder.DisplayedName);
                    return;
                }
                if (stopwatch.Elapsed.TotalSeconds >= seconds)
                {
                    throw exceptionFactory($"Folder {folder.DisplayedName} could not be checked out within {seconds} seconds.");
                }
                Thread.Sleep(200);
                UpdateWorkspace(workspace);
            }
        }

        /// <summary>The workspace file is the one shared repository, so an update fetches nothing.</summary>
        public void UpdateWorkspace(TCWorkspace workspace)
        {
            logger.Info("Workspace updated.");
        }
    }
}

namespace Tricentis.TCAPIHelper.Extensions
{
    public static class TCObjectExtensions
    {
        /// <summary>Appends a number to the name while a sibling has the same name.</summary>
        public static void EnsureUniqueName(this TCObject tcObject)
        {
            string baseName = tcObject.Name;
            for (int number = 1; tcObject.Element.Parent.Elements().Any(e => e != tcObject.Element && (string)e.Attribute("Name") == tcObject.Name); number++)
            {
                tcObject.Name = baseName + "_" + number;
            }
        }
    }
}
