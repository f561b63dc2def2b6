/*
 * A themed message dialog with two buttons, shown modally through the static show overloads. The
 * one-message overloads hide Button1 and make Button2 the single default OK button. The two-button
 * overload labels both buttons, makes one of them the default according to defaultYes, and returns
 * result. The yes handler sets result to true, while the no handler and Escape set it to false;
 * closing the window any other way leaves it false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;

using PhonebookServer.Lang;

namespace PhonebookServer.Windows
{
    public partial class UMessageBox :MetroWindow
    {
        public string Message
        {
            get { return this.lblMsg.Text; }
            set { this.lblMsg.Text = value; }
        }
        public string Button1String
        {
            get { return this.Button1.Content.ToString(); }
            set { this.Button1.Content = value; }
        }
        public string Button2String
        {
            get { return this.Button2.Content.ToString(); }
            set { this.Button2.Content = value; }
        }

        /// <summary>
        /// Starts false so that closing from the title bar counts as a No answer.
        /// </summary>
        private bool result = false;
        public UMessageBox()
        {
            InitializeComponent();

        }

        public static void show(string msg)
        {
            UMessageBox messageBox = new UMessageBox();
            messageBox.Title = LangUtils.GetDynamicString("STR_TIP");
            messageBox.Message = msg;
            messageBox.Button2String = LangUtils.GetDynamicString("STR_OK");

            // Hidden keeps Button1's layout space, unlike Collapsed, so Button2 stays in its usual
            // position.
            messageBox.Button1.Opacity = 0;
            messageBox.Button1.Visibility = Visibility.Hidden;
            messageBox.Button2.Focus();
            messageBox.Button2.IsDefault = true;
            messageBox.ShowDialog();
        }

        public static void show(string title, string msg, string button)
        {
            UMessageBox messageBox = new UMessageBox();

            // A null title or button label falls back to a language string; msg is used as given.
            if (title == null)
            {
                title = LangUtils.GetDynamicString("strTips");
            }

            if (button == null)
            {
                button = LangUtils.GetDynamicString("strOk");
            }

            messageBox.Title = title;
            messageBox.Message = msg;
            messageBox.Button2String = button;
            messageBox.Button1.Opacity = 0;
            messageBox.Button1.Visibility = Visibility.Hidden;
            messageBox.Button2.Focus();
            messageBox.Button2.IsDefault = true;
            messageBox.ShowDialog();
        }
        public static bool show(string title, string msg, string strBtn1, string strBtn2, bool defaultYes)
        {
            UMessageBox messageBox = new UMessageBox();
            messageBox.Title = title;
            messageBox.Message = msg;
            messageBox.Button1String = strBtn1;
            messageBox.Button2String = strBtn2;
            if (defaultYes)
            {
                messageBox.Button1.Focus();
                messageBox.Button1.IsDefault = true;
            }
            else
            {
                messageBox.Button2.Focus();
                messageBox.Button2.IsDefault = true;
            }
            messageBox.ShowDialog();
            // ShowDialog blocks until the window closes, so the value read here is the final
            // answer.
            return messageBox.result;
        }

        private void Yes_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            result = true;
            this.Close();
        }

        private void No_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            result = false;
            this.Close();
        }

        private void Button2_MouseLeave(object sender, MouseEventArgs e)
        {
            // Once the mouse leaves a button it is no longer the default, so Enter stops
            // triggering it.
            Button2.IsDefault = false;
        }

        private void Button1_MouseLeave(object sender, MouseEventArgs e)
        {
            Button1.IsDefault = false;
        }

        private void main_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is caught in the preview stage and closes the dialog with the same false
            // result as the No button.
            if (e.Key == Key.Escape)
            {
                result = false;
                this.Close();
            }

        }
    }
}
