using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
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
        /// <summary>
        /// The factory keeps its executor and controller in these private static fields. Clearing
        /// them makes the next call look beside the program again, and renaming the fields breaks
        /// this.
        /// </summary>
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
            // With no customization folder present, the default controller is created.
            Assert.Equal(typeof(CITestExecutionController), CIExecutionFactory.GetTestExecutionController().GetType());
            try
            {
                Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(AppContext.BaseDirectory, "store", "customization", "Customization.dll"), Path.Combine(folder, "Customization.dll"), true);
                ForgetCachedInstances();

                // Once the customization is loaded, creating a manager throws CIException.
                Assert.Throws<CIException>(() => new CIExecutionManager());
            }
            finally
            {
                // Removes the folder and the cached instances, so later tests get the defaults
                // again.
                Directory.Delete(folder, true);
                ForgetCachedInstances();
            }
        }

        [Fact]
        public void LibraryWithAMissingReferenceIsPassedOver()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "missing-reference");
            // AbsentBase lives only in memory and is never saved. DependentLibrary.dll on disk
            // therefore derives from a type whose assembly cannot be loaded.
            var absent = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("AbsentLibrary"), AssemblyBuilderAccess.Run);
            Type absentBase = absent.DefineDynamicModule("AbsentLibrary").DefineType("AbsentBase", TypeAttributes.Public).CreateType();
            var dependent = new PersistedAssemblyBuilder(new AssemblyName("DependentLibrary"), typeof(object).Assembly);
            dependent.DefineDynamicModule("DependentLibrary").DefineType("Dependent", TypeAttributes.Public, absentBase).CreateType();
            try
            {
                Directory.CreateDirectory(folder);
                dependent.Save(Path.Combine(folder, "DependentLibrary.dll"));
                ForgetCachedInstances();

                // The factory passes over the unloadable library and returns the default executor
                // instead of throwing.
                Assert.Equal(typeof(CITestExecutor), CIExecutionFactory.GetTestExecutor().GetType());
            }
            finally
            {
                Directory.Delete(folder, true);
                ForgetCachedInstances();
            }
        }
    }
}
