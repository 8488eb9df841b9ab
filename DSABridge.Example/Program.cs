// Example of DSABridge.Managed: DSABridge.Example.exe <package or group id> updates that package through the DSA service.
using System;
using System.Threading;
using DSABridge.Managed;
using DSABridge.Managed.Models;
using Intel.DSA.CommonCore.Enums;

namespace DSABridge.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // ServicePort may be null, which prints "none"; the run carries on either way.
            Console.WriteLine($"DSA service port: {new RestClient().ServicePort?.ToString() ?? "none"}");

            var session = new Session();
            // Throws if no argument is given or the argument is not a valid uint.
            var result = session.IsUpdateAvailable(uint.Parse(args[0]), out bool available, out var update, LanguageSetting.En);
            Console.WriteLine($"Update available: {result} {available} {update?.Id} {update?.Name} {update?.Version}");
            // A failed check or no available update ends the run, returning the Result's number as
            // the exit code.
            if (result != Result.Success || !available)
            {
                return (int)result;
            }

            var id = (uint)update.Id;
            Console.WriteLine($"Start download: {session.StartDownloadingUpdate(id)}");
            bool complete;
            // Each pass sleeps Config.CallbackInterval before polling. Only complete ends the
            // loop; a non-success result is just printed.
            do
            {
                Thread.Sleep(Config.CallbackInterval);
                result = session.CheckDownloadProgress(id, out complete, out uint percent);
                Console.WriteLine($"Download: {result} {percent}%");
            } while (!complete);

            // The start result is printed but not checked before install polling begins.
            Console.WriteLine($"Start install: {session.StartInstallingUpdate(id)}");
            do
            {
                Thread.Sleep(Config.CallbackInterval);
                result = session.CheckInstallProgress(id, out complete);
                Console.WriteLine($"Install: {result}{(complete ? " complete" : "")}");
            } while (!complete);

            // The exit code is the Result of the last install poll.
            return (int)result;
        }
    }
}
