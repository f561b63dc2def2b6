using System.Configuration;
using System.IO;
using PhonebookServer.Database;
using PhonebookServer.Log;
using Xunit;

namespace PhonebookServer.Tests
{
    /// <summary>
    /// The tests that use the database (the file that tests/App.config names) run one at a time.
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection : ICollectionFixture<LogServerStopper>
    {
    }

    /// <summary>
    /// Logger.Trace starts LogServer's foreground thread; it is stopped so that the run ends.
    /// </summary>
    public class LogServerStopper : System.IDisposable
    {
        public void Dispose()
        {
            LogServer.GetInstance().Stop();
        }
    }

    public static class TestDatabase
    {
        /// <summary>
        /// A new, empty database, made as the program makes it at its first start.
        /// </summary>
        public static void Create()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SQLiteConfig.DB_FILE));
            File.Delete(SQLiteConfig.DB_FILE);
            new SQLiteManager().OnCreate();
        }

        /// <summary>
        /// The program's settings file, PhonebookServer.exe.config, as ConfigUtil.SetAppConfig opens it.
        /// </summary>
        public static KeyValueConfigurationCollection ProgramSettings()
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = "PhonebookServer.exe.config" };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings;
        }
    }
}
