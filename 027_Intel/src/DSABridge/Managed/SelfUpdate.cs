/*
 * Asks the local service to update itself by posting an empty body to the selfupdate endpoint. The
 * response text is discarded, and any exception from the client, including a non-success status,
 * becomes Result.Error.
 */
using DSABridge.Managed.Models;

namespace DSABridge.Managed
{
    public class SelfUpdate
    {
        /// <summary>
        /// Updates the self.
        /// </summary>
        /// <param name="restClient">The RESTful client.</param>
        /// <returns>The Result.</returns>
        public Models.Result Update(RestClient restClient)
        {
            try
            {
                var request = restClient.RequestBuilder.GetSelfUpdateRequest();
                restClient.PostResponseFromService(request, string.Empty);

                return Models.Result.Success;
            }
            catch
            {
                return Models.Result.Error;
            }
        }
    }
}
