/*
 * Holds the install-specific strings used to name folders, the install and service builds. The
 * fields are public static but not readonly, so they can be reassigned at run time.
 */
using System;

namespace Intel.SUR.Config
{
    public class ID
    {
        public static String CUSTOM_INSTALL_STRING = "QUEENCREEK";
        public static String CUSTOM_TID_STRING = "YOUR-TID-GUID";
        public static String CUSTOM_INSTALL_NAME = "Intel(R) Computing Improvement Program";
        public static String CUSTOM_UPDATE_ASSET_ID = "YOUR-UPDATE-ASSET-ID";
        public static String UPLOADER_FOLDER_NAME = "Updater";

        //
        // Used just for testing: 
        // Should be left as is at all times
        //
        public static String CUSTOM_TID_STRING_TEST = "YOUR-TEST-TID-GUID";
        public static String DefaultTestKeyName = "fortest";

        /// <summary>
        /// Computed once at type initialization, so it stays _QUEENCREEK even if
        /// CUSTOM_INSTALL_STRING changes later.
        /// </summary>
        public static String CUSTOM_BUILD_SVC_STRING = "_" + CUSTOM_INSTALL_STRING;
    }
}
