// Does the calling host's part: starts the library's executions and prints what they return.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Exit code 0 on success, 2 for an unknown command or a missing argument, and 1 when
        /// anything thrown escapes, after printing only that exception's own message, not its inner
        /// ones. With no arguments the command is run, which asks for a junit result.
        /// </summary>
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "run";
            try
            {
                switch (command)
                {
                    // The guarded run case must stay above the plain one, because the first
                    // matching case wins. Example: run junit cfg.xml has three arguments and lands
                    // here, passing the file's text rather than its path.
                    case "run" when args.Length > 2:
                        Print(new CIExecutionManager().ExecuteTest(args[1], File.ReadAllText(args[2])));
                        return 0;
                    case "run":
                        // Example: run alone asks for a junit result, and run xml asks for
                        // whatever xml names, in both cases with no configuration.
                        Print(new CIExecutionManager().ExecuteTest(args.Length > 1 ? args[1] : "junit"));
                        return 0;
                    // local without a result file falls through to the usage message. Here the
                    // executor runs with a null configuration, and its result location is printed
                    // only after the run returns.
                    case "local" when args.Length > 1:
                        var localExecutor = new LocalEntryExecutor(args[1]);
                        localExecutor.ExecuteTest("junit", null);
                        Console.WriteLine("Result written to " + localExecutor.ResultSaveLocation);
                        return 0;
                    case "background":
                        // Without a config file the background run is started with a null
                        // configuration.
                        RunInBackground(args.Length > 1 ? File.ReadAllText(args[1]) : null);
                        return 0;
                    default:
                        Console.Error.WriteLine("Usage: run [resultType [configFile]] | local <resultFile> | background [configFile]");
                        return 2;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Starts one request, polls until all its entries are finished, checks that nothing changes
        /// afterwards, and stops it; a request that ends without a result fails.
        /// </summary>
        private static void RunInBackground(string configuration)
        {
            var manager = new CIBackgroundExecutionManager();
            Guid id = manager.StartExecution(configuration);
            Console.WriteLine("Started execution " + id);
            CIExecutionResult result = null;
            // All on an empty entry list is true, so a stored result with no entries ends the loop
            // at once.
            while (result == null || !result.ExecutionEntryInfos.All(entry => entry.Finished))
            {
                Thread.Sleep(100);
                // Passes the hash of the last result stored, or null on the first pass before any
                // result is seen.
                CIExecutionInfo info = manager.GetExecutionInfo(result?.Hash);
                Console.WriteLine(info.GetType().Name);
                // The request was running since StartExecution, so no running execution now means it failed.
                if (info is NoExecutionRunning)
                {
                    throw new InvalidOperationException("Execution " + id + " ended without a result.");
                }
                if (info is CIExecutionResult current)
                {
                    result = current;
                    foreach (ExecutionEntryInfo entry in current.ExecutionEntryInfos)
                    {
                        Console.WriteLine($"  {entry.Name}: {(entry.Finished ? entry.Result.ToString() : "not finished")}");
                    }
                }
            }
            // result is non-null here, because the loop only exits once a result has been stored.
            Console.WriteLine(manager.GetExecutionInfo(result.Hash).GetType().Name);
            manager.StopExecution(id);
            // Asked with no hash after the stop; the type name printed shows what the manager
            // reports once the request is gone.
            Console.WriteLine(manager.GetExecutionInfo(null).GetType().Name);
            Console.WriteLine(result.CurrentResult);
            // The run saves and closes the workspace after its last entry; wait for that before exiting.
            while (Tricentis.TCAPI.TCAPI.Instance?.IsWorkspaceOpen == true)
            {
                Thread.Sleep(50);
            }
        }

        private static void Print(XmlDocument document)
        {
            // Disposing the writer flushes the XML before the newline is written; CloseOutput
            // keeps its default of false, so Console.Out stays usable afterwards.
            var settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(Console.Out, settings))
            {
                document.Save(writer);
            }
            Console.WriteLine();
        }
    }
}
