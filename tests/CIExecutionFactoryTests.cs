using System;
using System.IO;
using System.Reflection;
using TOSCAContinuousIntegration.TOSCACIExecution;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using Xunit;

namespace CIExecution.Tests
{
    /// <summary>
    /// Lies in the test assembly beside the test program, where the factory looks; the attribute keeps it out.
    /// </summary>
    [IgnoreOnCustomizationLoading]
    public class IgnoredTestExecutionController : CITestExecutionController
    {
    }

    public class CIExecutionFactoryTests
    {
        private static void ForgetCachedInstances()
        {
            foreach (string field in new[] { "executor", "executionController" })
            {
                typeof(CIExecutionFactory).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public void CustomizationBesideTheProgramIsCreatedAndNeedsALicence()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "customization");
            ForgetCachedInstances();
            Assert.Equal(typeof(CITestExecutionController), CIExecutionFactory.GetTestExecutionController().GetType());
            try
            {
                Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(AppContext.BaseDirectory, "store", "customization", "Customization.dll"), Path.Combine(folder, "Customization.dll"), true);
                ForgetCachedInstances();

                Assert.Throws<CIException>(() => new CIExecutionManager());
            }
            finally
            {
                Directory.Delete(folder, true);
                ForgetCachedInstances();
            }
        }
    }
}
