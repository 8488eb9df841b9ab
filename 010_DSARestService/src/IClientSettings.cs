using System.Collections.Generic;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace DSARestService
{
    /// <summary>
    /// The settings calls of the DSA web client.
    /// </summary>
    public interface IClientSettings
    {
        List<object> GetAllSettings(UserLanguage userLanguage);

        object SetSetting(string settingName, string settingValue);

        object OpenFolder();

        object OpenIcip();

        object OpenFolderDialog();
    }
}
