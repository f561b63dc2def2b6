using System.IO;
using System.Windows;
using PhonebookServer.Database;
using PhonebookServer.Lang;

namespace PhonebookServer
{
    /// <summary>
    /// Creates the database on the first run and loads the chosen language before MainWindow opens.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (!SQLiteConfig.DB_INITED)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SQLiteConfig.DB_FILE));
                new SQLiteManager().OnCreate();
            }
            LangUtils.LoadLanguage(LangUtils.Language);
        }
    }
}
