/*
 * Reads string values from one local-machine registry key, whose path comes from globalData, and
 * pulls single tokens out of them by splitting on a delimiter. ReadEsrvKeyValue is the only
 * registry access; the extract methods build on it, and ExtractStartUpPath and ExtractPort fix the
 * value name, delimiter and position for the two items callers need. Every failure path yields an
 * empty string instead of an exception.
 */
using System;
using System.Management;
using Analyzer;


namespace Analyzer 
{
    public class EsrvRegistryReader
    {   
        /// <summary>
        /// Opens the key read-only; a missing key, a missing value or an exception each leave the
        /// result empty, and exceptions are only logged.
        /// </summary>
        public string ReadEsrvKeyValue(string keyvalue)
        {
            string esrvKey = globalData.EsrvRegistryPath + globalData.EsrvRegistryKey;

            string esrvInfo = string.Empty;
            try
            {
                using (Microsoft.Win32.RegistryKey wkpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(esrvKey))
                {
                    if (wkpKey != null)
                        if (wkpKey.GetValue(keyvalue) != null)
                            esrvInfo = wkpKey.GetValue(keyvalue).ToString();
                }
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception in ReadEsrvKeyValue() with msg: " + e.Message);
            }
            return esrvInfo;
        }

        public string ExtractItemFromImagePath(int itemPosition, char delimeter)
        {
            string imagePathStr = this.ReadEsrvKeyValue( "ImagePath");
            string resultStr = string.Empty;          
            if (!string.IsNullOrEmpty(imagePathStr))
            {
                // Splitting "\"C:\d\a.exe\" -x" on a quote gives "", "C:\d\a.exe" and " -x", so
                // position 1 is the quoted path.
                string[] values = imagePathStr.Split(delimeter);
                if (itemPosition >= 0 && itemPosition < values.Length)
                    resultStr = values[itemPosition];
            }
            return resultStr;
        }

        public string ExtractItemFromKeyValue(string KeyValue, string argument, char delimeter)
        {
            string keyInfoStr = this.ReadEsrvKeyValue( KeyValue);
            string resultStr = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(keyInfoStr))
                {
                    globalData.addmsg("Info: Collector key value" + KeyValue +" is: " + keyInfoStr);
                    string[] values = keyInfoStr.Split(delimeter);
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Takes the token two past the match because quoted tokens are separated
                        // by the text between the quotes: "\"--port\" \"80\"" splits into "",
                        // "--port", " ", "80", "", so a match at 1 yields 80. With repeated
                        // matches the last one wins.
                        if (string.Equals(values[i], argument)&&(i+2)<values.Length)
                        {
                            resultStr = values[i + 2];
                        }
                    }
                }
                else
                {
                    globalData.addmsg("Info: get empty collector " + KeyValue);
                }
                
            }

            catch (Exception e)
            {
                globalData.addmsg("WARNING: Exception in parsing "+ argument +" : " + e.Message);
            }         
            return resultStr;
        }

        public string ExtractStartUpPath()
        {   
            string startUpPath = string.Empty;
            string ESRVPath = ExtractItemFromImagePath(1,'"');
            if (!string.IsNullOrEmpty(ESRVPath))
                startUpPath = ESRVPath.Substring(0, ESRVPath.LastIndexOf('\\'));
            return startUpPath;
        }

        public string ExtractPort()
        {
            return ExtractItemFromKeyValue("_start","--port", '"');
        }
    }
}
