/*
 * Answers two availability questions from a ScanResults the caller already holds. One is whether
 * any available update is flagged IsIgccUpdate. The other is which available updates are linked to
 * devices in the Graphics category. Both return Error only when required inputs are null, and
 * otherwise return Success with the answer in out parameters. The second fills a list the caller
 * supplies.
 */
using BelleZo.Models;
using DSABridge.Managed.Models;
using Intel.DSA.CommonCore.Rules.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DSABridge.Managed
{
    public class Graphics
    {
        public Result IsIgccUpdateAvailable(out bool updateAvailable, out AvailableUpdate update, ScanResults scanResults)
        {
            updateAvailable = false;
            // update is cleared first, so it reads null on the Error path.
            update = null;            
            if (scanResults?.AvailableUpdates == null)
            {
                return Result.Error;
            }

            // Only the first flagged update is returned, even if several exist.
            update = scanResults.AvailableUpdates.FirstOrDefault(o => o.IsIgccUpdate);
            updateAvailable = update != null;

            return Result.Success;
        }

        public Result IsGraphicsDriverUpdateAvailable(out bool updateAvailable, List<AvailableUpdate> updates, ScanResults scanResults)
        {            
            updateAvailable = false;
            if (scanResults?.DevicesAndDrivers == null || scanResults?.AvailableUpdates == null || updates == null)
            {
                return Result.Error;
            }

            // The list belongs to the caller and is cleared here, so any entries it held before
            // the call are lost.
            updates.Clear();

            // Categories is keyed by the enum name as a string. If there is no Graphics entry, the
            // list stays empty and Success is still returned.
            if (scanResults.DevicesAndDrivers.Categories.ContainsKey(ComponentCategory.Graphics.ToString()))
            {
                var graphicsCategory = scanResults.DevicesAndDrivers.Categories[ComponentCategory.Graphics.ToString()];
                foreach (var deviceDetails in graphicsCategory.Devices)
                {
                    foreach (var updateId in deviceDetails.UpdateIds)
                    {
                        // Update ids with no matching available update are skipped.
                        var update = scanResults.AvailableUpdates.FirstOrDefault(o => o.Id == updateId);
                        if (update != null)
                        {
                            // Two devices can name the same update, and this check adds it once:
                            // device ids [7] and [7, 9] give two entries, not three.
                            if (!updates.Contains(update))
                            {
                                updates.Add(update);
                            }
                        }

                    }
                }
            }

            updateAvailable = updates.Count > 0;
            return Result.Success;
        }
    }
}
