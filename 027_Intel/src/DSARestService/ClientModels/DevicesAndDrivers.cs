/*
 * Holds categories keyed by string. The constructor starts with an empty dictionary, but the
 * public setter can replace it.
 */
using System.Collections.Generic;

namespace DSARestService.ClientModels
{
    public class DevicesAndDrivers
    {
        public Dictionary<string, Category> Categories { get; set; }

        public DevicesAndDrivers()
        {
            Categories = new Dictionary<string, Category>();
        }
    }
}
