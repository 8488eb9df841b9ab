/*
 * Implemented by report types that JsonHelper.ToJson serializes through their dictionary form.
 */
namespace Intel.DCA.EventLogCollection
{
    using System.Collections.Generic;

    public interface IDictionarizable
    {
        Dictionary<string, object> ToDictionary();
    }
}
