/*
 * Runs the resizable-BAR detection with the loaded configuration and OEM name, then prints the
 * resulting ArcOutput to the console as JSON.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System;

namespace DSAArcDetect64.Output
{
    public class JsonOutput : OutputBase
    {
        public JsonOutput(Uri dataUri, string oemName) : base(dataUri, oemName) { }

        public override void RunDetection()
        {
            LoadConfig();

            ResizableBarDetection rebarDetect = new ResizableBarDetection(Config);
            rebarDetect.Detect(out ArcOutput arcResults, OemName);

            Console.WriteLine(arcResults.SerializeToJson());
        }
    }
}
