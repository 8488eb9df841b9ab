/*
 * Entry point that checks for administrator rights and a 64-bit process, then reads up to three
 * arguments: output mode, data URI and OEM name. The mode picks VerboseOutput or JsonOutput, and
 * each runs its detection once. Any other mode, or none, prints usage.
 */
using DSAArcDetect64.Output;
using System;
using System.Security.Principal;

namespace DSAArcDetect64
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            bool isAdmin;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            if (!isAdmin)
            {
                Console.WriteLine("Please run as Administrator.");
                return;
            }

            if (!Environment.Is64BitProcess)
            {
                Console.WriteLine("Not running as a 64-bit process.");
                return;
            }

            Uri dataUri = null;
            // An invalid URI only prints a message. Execution goes on with dataUri still null, so
            // verbose mode then loads Rebar.json from the working directory.
            if (args?.Length > 1)
            {
                try
                {
                    dataUri = new Uri(args[1]);
                }
                catch
                {
                    Console.WriteLine($"{args[1]} is not a valid URI.");
                }
            }

            string oemName = null;
            if (args?.Length > 2)
            {
                oemName = args[2];
            }

            // Mode matching ignores case, so "JSON" also selects JSON output.
            if (args?.Length > 0 && string.Compare(args[0], "verbose", true) == 0)
            {
                VerboseOutput output = new VerboseOutput(dataUri, oemName);
                output.RunDetection();
            }
            else if (args?.Length > 0 && string.Compare(args[0], "json", true) == 0)
            {
                JsonOutput output = new JsonOutput(dataUri, oemName);
                output.RunDetection();
            }
            else
            {
                Console.WriteLine("Usage [verbose|json] [data uri]");
            }
        }
    }
}
