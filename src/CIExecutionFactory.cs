/*
 * Provides the process-wide test executor and execution controller, each created once and then
 * cached in a static field. Creation scans the application's base directory and its immediate
 * subfolders for libraries and uses the first suitable subclass of the abstract type it finds. If
 * none is found, it falls back to the built-in default class. A separate resolve hook, active only
 * after RegisterAssemblyLoader is called, loads otherwise unresolved references from the directory
 * named by the COMMANDER_HOME environment variable.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    public static class CIExecutionFactory
    {
        /// <summary>
        /// Set by the first GetTestExecutor call, and every later call returns this same instance.
        /// </summary>
        private static AbstractCITestExecutor executor;

        /// <summary>
        /// Cached the same way as executor, by GetTestExecutionController.
        /// </summary>
        private static AbstractCITestExecutionController executionController;

        public static AbstractCITestExecutor GetTestExecutor()
        {
            // Only the first call pays for the directory and assembly scan in
            // InitializeCustomizedOrDefaultInstance.
            if (executor == null)
            {
                executor = InitializeCustomizedOrDefaultInstance<AbstractCITestExecutor, CITestExecutor>();
            }
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Using TestExecutor of type: " + executor.GetType().Name);
            return executor;
        }

        public static AbstractCITestExecutionController GetTestExecutionController()
        {
            if (executionController == null)
            {
                executionController = InitializeCustomizedOrDefaultInstance<AbstractCITestExecutionController, CITestExecutionController>();
            }
            Logger.Debug(MethodInfo.GetCurrentMethod().DeclaringType, "Using TestExecutionController of type: " + executionController.GetType().Name);
            return executionController;
        }

        /// <summary>
        /// Returns a new instance of the first type found that is assignable to TBase, is neither
        /// TBase nor TDefault, and lacks IgnoreOnCustomizationLoadingAttribute. If no such type
        /// exists, it creates TDefault instead. Both paths use the parameterless constructor.
        /// </summary>
        private static TBase InitializeCustomizedOrDefaultInstance<TBase, TDefault>() where TDefault : TBase
        {
            DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            Type baseType = typeof(TBase);
            Type defaultType = typeof(TDefault);
            // Only immediate subfolders are searched, and the two tool folders are excluded, so
            // libraries nested deeper are never seen.
            var directories = dirInfo.GetDirectories("*", SearchOption.TopDirectoryOnly).Where(item => !item.FullName.Contains("\\Appium") && !item.FullName.Contains("\\AndroidSDK")).ToList();
            var dllFiles = new System.Collections.Generic.List<FileInfo>();
            directories.ForEach(directory => dllFiles.AddRange(directory.GetFiles("*.dll")));
            // Subfolder libraries are listed before those in the base directory, so a
            // customization in a subfolder wins over one beside the executable.
            dllFiles.AddRange(dirInfo.GetFiles("*.dll", SearchOption.TopDirectoryOnly));
            foreach (var file in dllFiles)
            {
                try
                {
                    var assembly = Assembly.LoadFrom(file.FullName);
                    // Assemblies whose full name contains the excluded marker, in any letter case,
                    // are loaded but their types are not inspected.
                    if (!assembly.FullName.ToLower().Contains("devexpress"))
                    {
                        // Excluding TDefault keeps the built-in class from being taken as a
                        // customization of itself, while its own subclasses still qualify.
                        var customizationTypes = assembly.GetTypes().Where(p => baseType.IsAssignableFrom(p) && p != baseType && p != defaultType).ToList();
                        foreach (var type in customizationTypes)
                        {
                            // Types marked with this attribute, such as LocalEntryExecutor, are
                            // passed over and the search moves on to the next type.
                            var attributes = type.GetCustomAttributes<IgnoreOnCustomizationLoadingAttribute>();
                            if (!attributes.Any())
                            {
                                var customizableInstance = Activator.CreateInstance(type);
                                // A license is requested only when a customization is used, never
                                // on the default path below.
                                CILicenseHandler.LicenseHandler.RequestLicense();
                                return (TBase)customizableInstance;
                            }
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                    // Files that are not loadable .NET assemblies, such as native libraries, are
                    // skipped. Any other exception leaves this method.
                    continue;
                }
                // A library whose types reference an assembly that cannot be found is passed over too.
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }
            }
            // Reached only when no scanned library yields a qualifying type.
            return (TBase)Activator.CreateInstance(defaultType);
        }

        internal static void RegisterAssemblyLoader()
        {
            // Each call adds another subscription to the resolve event.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(HandleTcapiAssemblyReferences);
        }

        /// <summary>
        /// Runs when the runtime cannot resolve an assembly. It looks directly in CommanderHome for
        /// a file named after the simple assembly name plus .dll and loads it. Returning null lets
        /// resolution fail as usual.
        /// </summary>
        private static Assembly HandleTcapiAssemblyReferences(object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);
            DirectoryInfo commanderHomeDirectory = new DirectoryInfo(CommanderHome);
            return commanderHomeDirectory.GetFiles(assemblyName.Name + ".dll").Select(LoadAssemblyFromFile).FirstOrDefault();
        }

        private static Assembly LoadAssemblyFromFile(FileInfo file)
        {
            return Assembly.LoadFile(file.FullName);
        }

        /// <summary>
        /// If the variable is undefined, ExpandEnvironmentVariables leaves the text unchanged, so
        /// this then holds the literal placeholder.
        /// </summary>
        private static readonly string CommanderHome = Environment.ExpandEnvironmentVariables("%COMMANDER_HOME%");
    }
}
