/*
 * Contract that sets a message's hidden status from string arguments, returning an int. It also
 * splits messages by hidden status for a given user language.
 */
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelleZo.Interfaces
{
    public interface IHiddenMessages
    {
        int SetMessageHiddenStatus(string updateId, string isHidden, string hiddenUntil);

        List<Message> CategorizeMessagesByHiddenStatus(ReadOnlyCollection<Message> messagesToCategorize, UserLanguage userLanguage);
    }
}
