// Does the calling host's part: starts the library's executions and prints what they return.
using System;
using System.IO;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "run";
            try
            {
                switch (command)
                {
                    case "run" when args.Length > 2:
                        Print(new CIExecutionManager().ExecuteTest(args[1], File.ReadAllText(args[2])));
                        return 0;
                    case "run":
                        Print(new CIExecutionManager().ExecuteTest(args.Length > 1 ? args[1] : "junit"));
                        return 0;
                    case "local" when args.Length > 1:
                        var localExecutor = new LocalEntryExecutor(args[1]);
                        localExecutor.ExecuteTest("junit", null);
                        Console.WriteLine("Result written to " + localExecutor.ResultSaveLocation);
                        return 0;
                    default:
                        Console.Error.WriteLine("Usage: run [resultType [configFile]] | local <resultFile>");
                        return 2;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        private static void Print(XmlDocument document)
        {
            var settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(Console.Out, settings))
            {
                document.Save(writer);
            }
            Console.WriteLine();
        }
    }
}
