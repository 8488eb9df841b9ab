using System.Threading.Tasks;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Finds the download center's product id of an Intel system (board) from its model.
    /// </summary>
    public interface IProductLookupSource
    {
        Task<uint?> GetProductId(string model);
    }
}
