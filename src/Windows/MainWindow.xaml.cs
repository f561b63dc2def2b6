using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using MahApps.Metro.Controls;

using PhonebookServer.Lang;
using PhonebookServer.Pages;
using PhonebookServer.HttpServer;
using PhonebookServer.HttpServer.Server;
using PhonebookServer.NamedPipes.InterProcessComm;
using PhonebookServer.NamedPipes.CommPipe;
using PhonebookServer.Log;
using PhonebookServer.Utils;

namespace PhonebookServer.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// StartServer creates a server only when this is null, so a server assigned from outside
        /// is reused and only reconfigured.
        /// </summary>
        public PhonebookServer.HttpServer.HttpWebServer WebServer { get; set; }
        // Page shown recently
        Page page = null;

        private void OnImageMouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void OnLangSelect(object sender, MouseButtonEventArgs e)
        {
            // The sender must be an Image whose Tag holds the language code as a string.
            Image imgSender = (Image)sender;
            string lang = (string)imgSender.Tag;

            LangUtils.Language = lang;
            LangUtils.LoadLanguage(lang);

            TabItem tabSelected = (TabItem)manageTab.SelectedItem;
            if (tabSelected != null)
            {
                if (page != null)
                {
                    // Log and Home pages are refreshed in place, a TelephoneBook page is replaced
                    // by a new instance and navigated to, and any other page is left as it is.
                    if (page is Pages.Log)
                    {
                        ((Pages.Log)page).RefreshPage(); 

                    }
                    else if (page is Home)
                    {
                        ((Home)page).UpdateInfo();

                    }
                    else if (page is TelephoneBook)
                    {
                        page = new TelephoneBook(this);
                        workSpace.NavigationService.Navigate(page);
                    }
                }
            }

            
        }

        private void OnImageMouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void OnTabSelectedChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tbInstance = (TabControl)sender;
            TabItem tabSelected = (TabItem)tbInstance.SelectedItem;
            if (tabSelected != null)
            {
                // Dropping the previous journal entry before each navigation keeps the frame from
                // building a back history of earlier tab pages.
                workSpace.NavigationService.RemoveBackEntry();
                // A Tag matching no case leaves page at its previous value, so the last page is
                // navigated to again.
                switch ((string)tabSelected.Tag)
                {
                    case "HOME":
                        page = new Pages.Home(this);
                        break;
                    case "PB":
                       page = new Pages.TelephoneBook(this);
                        break;
                    case "LOG":
                        page = new Pages.Log();
                        break;
                }
                workSpace.NavigationService.Navigate(page);
            }
        }

        private void PreviewClick(object sender, KeyEventArgs e)
        {
            // Marking Left and Right as handled in the preview stage stops these keys from
            // reaching the controls beneath the element this handler is attached to.
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
            }
        }

        private void OnTabControlMouseEnter(object sender, MouseEventArgs e)
        {
            manageTab.Focus();
        }

        private void BeginShutdown(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (WebServer != null && WebServer.IsRunning)
            {
                WebServer.Stop();
            }
            // Exit ends the whole process with code 0, including any threads still running for the
            // pipe channel or the server, rather than only closing the window.
            System.Environment.Exit(0);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Logger.Trace("SetupLog", "OnLoaded start", LogType.DEBUG);
            sysVerLbl.Content = LangUtils.GetDynamicString("MSG_COPYRIGHT") + " " + ConfigUtil.GetAppConfig("SYS_VER");

            CmdRun();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this check ensures.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void CmdRun()
        {
            Logger.Trace("SetupLog", "CmdRun start", LogType.DEBUG);
            Config.PhonebookConfigList configs = Config.PhonebookConfigList.Read(Config.PhonebookConfig.CONFIG_FILE);
            // Without a readable config holding at least one entry, neither the pipe nor the web
            // server is started; only the first entry is ever used.
            if(configs != null && configs.Count > 0)
            {
                Logger.Trace("SetupLog", "CmdRun config existed", LogType.DEBUG);
                Config.PhonebookConfig config = configs[0];
                Logger.Trace("SetupLog", "CmdRun setup named pipe, pipe name=" + config.PipeName, LogType.DEBUG);
                IChannelManager cm = new PipeManager(config.PipeName);

                // The pipe channel is initialized before the web server starts, and the manager is
                // held only in this local variable.
                cm.Initialize();
                Logger.Trace("SetupLog", "CmdRun setup done", LogType.DEBUG);

                StartServer(config.ServerAddress, config.Port, config.AuthName, config.AuthPwd);
            }
        }

        private void StartServer(string srvAddr, int port, string authName, string authPwd)
        {
            Logger.Trace("SetupLog", "StartServer", LogType.DEBUG);

            if(WebServer == null) WebServer = new HttpWebServer(srvAddr, port);
            BasicAuthenticator basic = WebServer.Authenticator as BasicAuthenticator;
            if (basic != null)
            {
                // Authentication is switched off and old users cleared before the new ones are
                // applied, so an empty name or password leaves the server without authentication
                // rather than keeping earlier credentials; name "admin" with password "  " trims
                // to empty, adds no user and leaves RequireAuthentication false. If the
                // authenticator is not a BasicAuthenticator, these settings are left untouched.
                WebServer.RequireAuthentication = false;
                basic.ClearUser();
                if (authName != null && authName.Trim().Length > 0 && authPwd != null && authPwd.Trim().Length > 0)
                {
                    basic.AddUser(authName, authPwd);
                    WebServer.RequireAuthentication = true;
                }
            }
            Logger.Trace("SetupLog", "StartServer start web server", LogType.DEBUG);
            WebServer.Start();
        }
    }
}
