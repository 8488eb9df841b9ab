using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Intel.DSA.CommonCore.Enums;

namespace DSABridge.Managed.Models
{
    /// <summary>
    /// Body for requests that take one id. For example, new UpdateIdRequest(7).ToJson() gives
    /// {"id":7}.
    /// </summary>
    public class UpdateIdRequest
    {
        #region object

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateIdRequest"/> class.
        /// </summary>
        /// <param name="updateId">The update identifier.</param>
        public UpdateIdRequest(uint updateId)
        {
            id = updateId;
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns the JSON string.
        /// </summary>
        /// <returns>The JSON string.</returns>
        public string ToJson()
        {
            // Default serializer options, so the lowercase property names go out exactly as
            // written.
            return JsonSerializer.Serialize(this);
        }

        #endregion

        #region attributes

        /// <summary>
        /// The update identifier.
        /// </summary>
        public uint id { get; set; }

        #endregion
    }

    /// <summary>
    /// Body carrying the id inside a list. For example, new UpdateIdsRequest(7,
    /// InstallMode.Clean).ToJson() gives {"ids":[7],"mode":1}.
    /// </summary>
    public class UpdateIdsRequest
    {
        #region object

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateIdsRequest"/> class.
        /// </summary>
        /// <param name="updateId">The update identifier.</param>
        public UpdateIdsRequest(uint updateId)
        {
            // mode is left at InstallMode.Default, which serializes as 0.
            ids = new List<uint> { updateId };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateIdsRequest"/> class.
        /// </summary>
        /// <param name="updateId">The update identifier.</param>
        /// <param name="installMode">The install mode.</param>
        public UpdateIdsRequest(uint updateId, InstallMode installMode)
        {
            ids = new List<uint> { updateId };
            mode = installMode;
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns the JSON string.
        /// </summary>
        /// <returns>The JSON string.</returns>
        public string ToJson()
        {
            return JsonSerializer.Serialize(this);
        }

        #endregion

        #region attributes

        /// <summary>
        /// The identifiers.
        /// </summary>
        public List<uint> ids { get; set; }

        public InstallMode mode { get; set; }
        #endregion
    }
}
