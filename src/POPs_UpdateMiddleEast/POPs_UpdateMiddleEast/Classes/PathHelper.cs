/*
 * Builds every file and folder path the updater uses, all rooted at the running application's base
 * directory, so the updater must sit in the same folder as POPsRestaurant.exe. Versioned zip names
 * put the number after a prefix, e.g. GetTempPathZip_SQL(12) gives
 * <base>\Update_Temp_Data\SQL_12.zip, and Program extracts each zip into a sibling folder named
 * without the extension.
 */
using System;
using System.IO;

namespace POPs_UpdateMiddleEast.Classes
{
    class PathHelper
    {
        public static string GetPOPsExecutablePath()
        {
            return Path.Combine(GetPOPsFolder(), "POPsRestaurant.exe");
        }

        public static string GetPOPsFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetUpdateTempPath()
        {
            return Path.Combine(GetPOPsFolder(), "Update_Temp_Data");
        }

        public static string GetTempPathZip_SQL(int version)
        {
            return Path.Combine(GetUpdateTempPath(), "SQL_" + version.ToString() + ".zip");
        }

        public static string GetTempPathZip_MEA(int version)
        {
            return Path.Combine(GetUpdateTempPath(), "MEA_" + version.ToString() + ".zip");
        }

        /// <summary>
        /// Program merges the extracted content of FILES_ zips and of POPsRestaurant.zip into the
        /// application folder.
        /// </summary>
        public static string GetTempPathZip_Files(int version)
        {
            return Path.Combine(GetUpdateTempPath(), "FILES_" + version.ToString() + ".zip");
        }

        public static string GetTempPathZip_PopsRestaurant()
        {
            return Path.Combine(GetUpdateTempPath(), "POPsRestaurant.zip");
        }

        public static string GetFileInfo()
        {
            return Path.Combine(GetPOPsFolder(), "FILES_INFO.ini");
        }
    }
}
