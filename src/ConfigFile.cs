/*
 * Parses an INI file into one case-insensitive map keyed "section/key" and copies the entries it
 * needs into properties. The one-argument constructor fills the general settings. The edition
 * constructor chains to it first and then fills the edition settings, so an edition instance
 * carries both sets.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FWUpdate
{
    /// <summary>
    /// Reads Config.ini. MEInfo and the minimum BIOS and EC versions come from [General]. With an
    /// edition code (2 consumer, 3 corporate) FWUpdateExe, Bin, OEMID and AdditionalParams come from
    /// that edition's section. A missing file, section or key gives an empty value.
    /// </summary>
    public class ConfigFile
    {
        /// <summary>
        /// sSection starts empty, so keys placed before any header are stored as "/key". A key
        /// repeated in the same section keeps its last value.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ConfigFile(string sPath)
        {
            string sSection = "";

            if (File.Exists(sPath))
            {
                foreach (string sLine in File.ReadAllLines(sPath))
                {
                    string str = sLine.Trim();
                    int iEquals = str.IndexOf('=');

                    // Lines are trimmed first, so indented headers and keys still match. A line
                    // whose "=" is at index 0, or that starts with ";", is skipped. For "Bin =
                    // ME.bin" the key is "Bin" and the value is "ME.bin"; any later "=" stays in
                    // the value.
                    if (str.StartsWith("[") && str.EndsWith("]"))
                        sSection = str.Substring(1, str.Length - 2).Trim();
                    else if (iEquals > 0 && !str.StartsWith(";"))
                        values[sSection + "/" + str.Substring(0, iEquals).Trim()] = str.Substring(iEquals + 1).Trim();
                }
            }

            MEInfo = ReadValue("General", "MEInfo");
            MinBIOSVersion = ReadValue("General", "MinBIOSVersion");
            MinECVersion = ReadValue("General", "MinECVersion");
        }

        public ConfigFile(string sPath, int iEdition) : this(sPath)
        {
            // Any other code maps to the empty section, so those four properties can only come
            // from keys written before the first header.
            string sSection = (iEdition == 2) ? "Consumer" : (iEdition == 3) ? "Corporate" : "";

            FWUpdateExe = ReadValue(sSection, "FWUpdateExe");
            Bin = ReadValue(sSection, "Bin");
            OEMID = ReadValue(sSection, "OEMID");
            AdditionalParams = ReadValue(sSection, "AdditionalParams");
        }

        private string ReadValue(string sSection, string sKey)
        {
            string sValue;
            return values.TryGetValue(sSection + "/" + sKey, out sValue) ? sValue : "";
        }

        public string MEInfo { get; set; }

        public string MinBIOSVersion { get; set; }

        public string MinECVersion { get; set; }

        public string FWUpdateExe { get; set; }

        public string Bin { get; set; }

        public string OEMID { get; set; }

        public string AdditionalParams { get; set; }
    }
}
