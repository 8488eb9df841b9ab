/*
 * Treats the network as available when the version URI from the application settings can be
 * reached, and waits synchronously on that check. Any exception, including one raised while
 * reading settings, is logged and reported as false.
 */
using System;

using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Newtonsoft.Json;
using Intel.DSA.CommonCore.Models;
using static Intel.DSA.CommonCore.Global;
using BelleZo.Controllers.Network;

namespace BelleZo.Helpers
{
    public class NetworkHelpers
    {
        public static bool IsInternetAvailable()
        {
            try
            {
                var controller = new ConfigurationController(new SettingsReadController());
                var uri = controller.GetVersionUri();

                return Download.IsUriAvailable(uri).Result;
            }
            catch (Exception e)
            {
                Logging.TraceError(e, typeof(NetworkHelpers), nameof(IsInternetAvailable));
                return false;
            }
        }
    }
}
