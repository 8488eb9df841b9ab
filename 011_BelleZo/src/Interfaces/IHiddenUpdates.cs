/*
 * Contract for hiding updates. It sets an update's hidden status from string inputs, returning an
 * int and a formatted hidden-until string through an out parameter. It also refreshes and returns
 * the muted identifiers, and converts updates into MutableUpdate items by hidden status.
 */
using Intel.DSA.CrossCommonCore.Rules.Enums;
using HiddenUpdateConfig = Intel.DSA.CommonCore.Models.HiddenUpdateConfig;
using BelleZo.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelleZo.Interfaces
{
    public interface IHiddenUpdates
    {
        int SetUpdateHiddenStatus(string updateId, string isHidden, string hiddenUntil, UserLanguage userLanguage, out string hiddenUntilString);

        List<HiddenUpdateConfig> GetAndRefreshMutedIdentifiers();

        List<MutableUpdate> CategorizeUpdatesByHiddenStatus(ReadOnlyCollection<Update> updates, UserLanguage userLanguage);
    }
}
