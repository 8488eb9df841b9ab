using System;
using System.Threading.Tasks;
using BelleZo.Interfaces;

namespace BelleZo.Helpers
{
    public static class DownloadCenterHelpers
    {
        /// <summary>
        /// The download center's product id of this computer if it is an Intel system (its board is made by Intel),
        /// else null.
        /// </summary>
        public static async Task<uint?> GetIntelSystemIdFromModel(ISystemInformation systemInformation, IProductLookupSource productLookupSource)
        {
            var manufacturer = systemInformation.GetMotherboardManufacturer();
            var model = systemInformation.GetMotherboardModel();
            if (manufacturer == null || manufacturer.IndexOf("Intel", StringComparison.OrdinalIgnoreCase) < 0 || string.IsNullOrWhiteSpace(model))
            {
                return null;
            }

            return await productLookupSource.GetProductId(model.Trim());
        }
    }
}
