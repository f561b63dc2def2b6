/*
 * Reads and writes appSettings values. Writes go to the config file beside the program and then
 * refresh the cached section, so later reads see them.
 */
using PhonebookServer.DataAPI;
using System.Configuration;


namespace PhonebookServer.Utils
{
    public class ConfigUtil
    {
        public static void SetAppConfig(string key, string val)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            // The file beside the program, whatever the current working directory.
            map.ExeConfigFilename = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PhonebookServer.exe.config");
            Configuration cfa = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // The key must already be in the file, because the indexer returns null for an absent
            // key and setting Value then throws.
            cfa.AppSettings.Settings[key].Value = val;
            cfa.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        public static string GetAppConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
