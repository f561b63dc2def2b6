/*
 * Lets the user pick or type a server URL. On load it reads the saved URLs from the XML file into
 * the combo box. On confirm, trimmed text not already saved is appended to the list and the file
 * is rewritten, the window closes, and SetSrvUrlEvent receives the URL ending in a slash.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

using PhonebookServer.Xml;

namespace PhonebookServer.Windows
{
    /// <summary>
    /// SettingSrvUrl.xaml 的交互逻辑
    /// </summary>
    public partial class SettingSrvUrl : MetroWindow
    {
        public SettingSrvUrl()
        {
            InitializeComponent();
        }

        public delegate void SetSrvUrlHandler(string url);
        public event SetSrvUrlHandler SetSrvUrlEvent;
        /// <summary>
        /// Filled by OnLoaded and reused by SetSrvUrl for the duplicate check and the save; Read
        /// returns an empty list, not null, when the file is missing or unreadable.
        /// </summary>
        ServerUrlList _srvUrlList = null;

        // 窗体加载事件
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            //读取已有url
            _srvUrlList = ServerUrlList.Read(ServerUrl.SrvUrlConfig);
            SrvUrlCBox.Items.Clear();
            //遍历添加条目
            foreach (ServerUrl srvUrl in _srvUrlList)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = srvUrl.Url;
                SrvUrlCBox.Items.Add(item);
            }
        }

        // 设置url
        private void SetSrvUrl(object sender, RoutedEventArgs e)
        {
            //输入url为空不处理
            if (SrvUrlCBox.Text.Trim().Length == 0)
                return;
            //如果url没有则添加，写xml文件
            bool exist = false;
            foreach (ServerUrl srvUrl in _srvUrlList)
            {
                if (srvUrl.Url == SrvUrlCBox.Text.Trim())
                {
                    exist = true;
                    break;
                }
            }
            if (!exist)
            {
                ServerUrl newUrl = new ServerUrl();
                newUrl.Url = SrvUrlCBox.Text.Trim();
                _srvUrlList.Add(newUrl);
                //写xml文件
                _srvUrlList.Write(ServerUrl.SrvUrlConfig);
            }
            this.Close();
            //发送设置的url
            string url = SrvUrlCBox.Text.Trim();
            if (url.Last() != '/')
                url += "/";
            SetSrvUrlEvent(url);
        }
    }
}
