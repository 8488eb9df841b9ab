/*
 * Registry subkey paths and value name for consent; CONSENT_REGISTRY resolves to
 * SOFTWARE\Intel\SUR\ICIP.
 */
using System;

namespace Intel.SUR.Config
{
    public class RegistryBase
    {
        public static String DEFAULT_SUR_REGISTRY = "SOFTWARE\\Intel\\SUR";
        public static String CONSENT_REGISTRY = DEFAULT_SUR_REGISTRY + "\\ICIP";
        public static String CONSENT_REGISTRY_KEY_NAME = "Consent";
    }
}
