/*
 * Lets the user start and stop the web server held by the main window, and shows its state.
 * OnLoaded fills the counts, the saved credentials from app settings, a port and the local IP
 * list. PortChange checks each edit of the port box and enables the start button only for a valid,
 * free port. OnOffWebServer either stops the server or builds a new one from the form, starts it
 * and saves port and credentials back to app settings. After each change, UpdateInfo locks or
 * unlocks the inputs according to _window.WebServer, the state every handler shares.
 */
using PhonebookServer.HttpServer;
using PhonebookServer.DataAPI;
using PhonebookServer.Lang;
using PhonebookServer.Utils;
using PhonebookServer.Windows;
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PhonebookServer.Pages
{
    public partial class Home : Page
    {
        public Home(Windows.MainWindow window)
        {
            // Every handler reads the shared server through this window, so it is stored before
            // the page can load.
            this._window = window;
            this.InitializeComponent();
        }

        #region events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // update contact
            contactLbl.Content = PhonebookHandler.GetContactCount();
            dirLbl.Content = PhonebookHandler.GetDirectoryCount();
            // update auth user name and password
            authNameLbl.Text = ConfigurationManager.AppSettings["USN"].Trim();
            authPwdLbl.Password = ConfigurationManager.AppSettings["PSW"].Trim();
            // update port
            if (_window.WebServer != null && _window.WebServer.IsRunning)
            {
                // A running server keeps its own port, and otherwise the next free port is
                // suggested.
                portLbl.Text = _window.WebServer.Port.ToString();
            }
            else portLbl.Text = PortManager.GetNextAvailablePort().ToString();
            // update ip
            foreach (string item in NetworkUtil.GetAllIP())
            {
                ipCBox.Items.Add(item);
            }
            ipCBox.SelectedIndex = 0;
            // Before the first start there is no server object, so UpdateInfo returns at once and
            // the inputs stay enabled.
            UpdateInfo();
        }

        private void PortCheck(object sender, KeyEventArgs e)
        {
            // The key is marked handled, which suppresses it, unless it is a top-row or keypad
            // digit.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void PortChange(object sender, TextChangedEventArgs e)
        {
            // While the server runs the port box is locked and holds the live port, so nothing is
            // checked.
            if (_window.WebServer != null && _window.WebServer.IsRunning)
            {
                return;
            }
            // The button is disabled first and re-enabled only in the valid, free-port branch
            // below.
            onOffBtn.IsEnabled = false;
            TextBox currentBox = sender as TextBox;
            TextChange[] changes = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);
            // Only the first change is examined, and a single keystroke produces one change.
            int offset = changes[0].Offset;
            if (changes[0].AddedLength > 0 || changes[0].RemovedLength > 0)
            {
                int port = 0;
                // Empty text, a sign or a decimal point fails the parse, so the start button stays
                // disabled. The upper bound is the largest TCP port number.
                if (!int.TryParse(currentBox.Text, NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > IPEndPoint.MaxPort)
                {
                    // For example, typing 7 after 65535 gives 655357, which is above the limit, so
                    // the one added character at offset 5 is removed to restore 65535. Setting
                    // Text raises this handler again, and that call checks the restored value.
                    if (changes[0].AddedLength > 0)
                    {
                        currentBox.Text = currentBox.Text.Remove(offset, changes[0].AddedLength);
                    }
                    // The whole text is selected so that the next keystroke replaces it.
                    currentBox.Select(0, currentBox.Text.Length);
                }
                else
                {
                    // A port already in use shows the tip and leaves the start button disabled.
                    if (NetworkUtil.PortInUse(port))
                    {
                        portTipLbl.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        portTipLbl.Visibility = Visibility.Hidden;
                        onOffBtn.IsEnabled = true;
                    }
                }
            }
        }


        private void OnOffWebServer(object sender, RoutedEventArgs e)
        {
            if (_window.WebServer != null && _window.WebServer.IsRunning)
            {
                _window.WebServer.Stop();
                LogInfoHandler.AddLog("MSG_STOP_SERVER", null);
            }
            else
            {
                string ipAddress = ipCBox.Text.Trim();
                string authUsr = authNameLbl.Text.Trim();
                string authPwd = authPwdLbl.Password.Trim();
                _window.WebServer = new HttpWebServer(ipAddress);
                // The cast throws if the server's authenticator is not a BasicAuthenticator.
                HttpServer.Server.BasicAuthenticator auth = (HttpServer.Server.BasicAuthenticator)_window.WebServer.Authenticator;
                // Authentication is switched off and the user list emptied before the form is
                // read, so a blank name or password starts the server without authentication.
                _window.WebServer.RequireAuthentication = false;
                auth.ClearUser();
                if (authUsr != null && authUsr.Length > 0 && authPwd != null && authPwd.Length > 0)
                {
                    auth.AddUser(authUsr, authPwd);
                    _window.WebServer.RequireAuthentication = true;
                    LogInfoHandler.AddLog("MSG_ADD_AUTH", null);
                }
                string port = portLbl.Text.Trim();
                // int.Parse throws on text that is not an integer, and PortChange enables this
                // button only after a successful parse.
                _window.WebServer.Port = int.Parse(port);
                _window.WebServer.Start();
                // Settings are written only after Start returns, so a failed start saves nothing.
                // The PORT, USN and PSW keys must already exist, or the indexer gives null.
                System.Configuration.Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                cfa.AppSettings.Settings["PORT"].Value = port;
                cfa.AppSettings.Settings["USN"].Value = authUsr;
                cfa.AppSettings.Settings["PSW"].Value = authPwd;
                cfa.Save();
                LogInfoHandler.AddLog("MSG_START_SERVER", _window.WebServer.ServerUri.ToString());
            }
            // Both branches end here so that the button text, the locks and the address follow the
            // new running state.
            UpdateInfo();
        }

        public void UpdateInfo()
        {
            if (_window.WebServer == null) return;
            // update state
            portLbl.IsEnabled = !_window.WebServer.IsRunning;
            authNameLbl.IsEnabled = !_window.WebServer.IsRunning;
            authPwdLbl.IsEnabled = !_window.WebServer.IsRunning;
            ipCBox.IsEnabled = !_window.WebServer.IsRunning;
            // update address
            pbSrvLink.Visibility = _window.WebServer.IsRunning ? Visibility.Visible : Visibility.Hidden;
            onOffBtn.Content = _window.WebServer.IsRunning ? LangUtils.GetDynamicString("STR_STOP") : LangUtils.GetDynamicString("STR_START");
            // The label holds the server's Uri object while running and null while stopped.
            pbSrvLbl.Content = _window.WebServer.IsRunning ? _window.WebServer.ServerUri : null;
        }

        private void CopyServerAddr(object sender, RoutedEventArgs e)
        {
            // This needs a running server, because the label content is null otherwise.
            string copystr = pbSrvLbl.Content.ToString();
            Clipboard.SetDataObject(copystr);
        }

        private void CopyMouseEnter(object sender, MouseEventArgs e)
        {
            // The cast assumes the event comes from an Image control.
            Image image = (System.Windows.Controls.Image)sender;
            image.Cursor = Cursors.Hand;
            image.ToolTip = LangUtils.GetDynamicString("STR_COPY");
        }

        #endregion

        #region variable

        /// <summary>
        /// 主窗口对象
        /// </summary>
        private MainWindow _window = null;

        #endregion
    }
}
