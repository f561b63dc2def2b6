/*
 * Shows the stored log entries as a numbered list of checkable rows and lets the user edit, delete
 * or clear them. RefreshPage reads the logs through LogInfoHandler and parses them with LogUtils
 * into _logs. FillLog then rebuilds the rows, and _items keeps them in the same order as _logs.
 * The select, delete and clean handlers act only through _items. Each of them does nothing while
 * the list is empty, and any deletion ends with another RefreshPage.
 */
using PhonebookServer.DataAPI;
using PhonebookServer.Lang;
using PhonebookServer.Utils;
using PhonebookServer.Views.custom;
using PhonebookServer.Windows;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PhonebookServer.Pages
{
    public partial class Log : Page
    {
        public Log()
        {
            this.InitializeComponent();
        }

        #region event

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The Loaded event fires each time the page enters the visual tree, so the list is
            // reloaded from storage each time it is shown.
            RefreshPage();
        }

        private void UnCheckAll(object sender, RoutedEventArgs e)
        {
            SetCheckState2LogItems(false);
        }

        private void CheckAll(object sender, RoutedEventArgs e)
        {
            SetCheckState2LogItems(true);
        }

        /// <summary>
        /// delete selected logs
        /// </summary>
        private void DeleteLog(object sender, RoutedEventArgs e)
        {
            List<int> ids = new List<int>();
            if (_items != null && _items.Count > 0)
            {
                foreach (LogItem item in _items)
                {
                    if (item.CheckState) ids.Add(item.Log.Id);
                }
                // The ids list is never null here. With nothing checked, the method returns
                // without asking.
                if (ids == null || ids.Count == 0) return;
                // Deletion goes ahead only when the dialog call returns true.
                if (UMessageBox.show(LangUtils.GetDynamicString("STR_TIP"), LangUtils.GetDynamicString("MSG_DEL_WARN"), LangUtils.GetDynamicString("STR_YES"), LangUtils.GetDynamicString("STR_NO"), false))
                {
                    LogInfoHandler.DeleteLogs(ids);
                    // Rebuilding from storage renumbers the rows and replaces _items, so it
                    // matches the logs that remain.
                    RefreshPage();
                }
            }
        }

        /// <summary>
        /// refresh page info
        /// </summary>
        public void RefreshPage()
        {
            _logs = LogUtils.ParseLogList(LogInfoHandler.GetLogInfos());
            FillLog();
        }

        /// <summary>
        /// clean the log list
        /// </summary>
        private void CleanLogs(object sender, RoutedEventArgs e)
        {
            // The guard counts the rows on screen, not the stored logs, so with no rows shown
            // nothing is asked or deleted.
            if (_items != null && _items.Count > 0)
            {
                if (UMessageBox.show(LangUtils.GetDynamicString("STR_TIP"), LangUtils.GetDynamicString("MSG_CLEAN_WARN"), LangUtils.GetDynamicString("STR_YES"), LangUtils.GetDynamicString("STR_NO"), false))
                {
                    LogInfoHandler.DeleteAllLogs();
                    RefreshPage();
                }
            }
        }

        #endregion

        #region function

        private void SetCheckState2LogItems(bool check)
        {
            if (_items != null && _items.Count > 0)
            {
                foreach (LogItem item in _items)
                {
                    item.CheckState = check;
                }
            }
        }

        private StackPanel CreateList(List<LogInfo> logs)
        {
            // A null or empty input returns null and leaves _items untouched, but FillLog never
            // calls this method in that case.
            StackPanel list = null;
            if (logs != null && logs.Count > 0)
            {
                Thickness itemThickness = new Thickness(0, 3, 0, 0);
                list = new StackPanel();
                // _items is replaced on each build, so it holds only the rows now shown.
                _items = new List<LogItem>();
                int index = 0;
                for (int i = 0; i < logs.Count; i++)
                {
                    LogItem item = new LogItem(logs[i]);
                    // Edits made inside an item are written straight back to storage through
                    // UpdateLog.
                    item.UpdateLogEvent += UpdateLog;
                    // Numbering starts at 1, so index always equals i + 1. For example, the third
                    // log is shown as 3.
                    item.IndexTBox.Text = (++index).ToString();
                    item.Margin = itemThickness;
                    _items.Add(item);
                    list.Children.Add(item);
                }
            }
            return list;
        }

        private void UpdateLog(LogInfo log)
        {
            LogInfoHandler.ModifyLog(log);
        }

        private void FillLog()
        {
            // The old view is cleared first, so an empty result leaves the list blank.
            LogList.Content = null;
            // Select-all is reset to match the freshly built, unchecked rows. IsChecked.Value
            // needs the box not to be in its null, indeterminate state.
            if (ChkAll.IsChecked.Value) ChkAll.IsChecked = false;
            // With no logs, _items stays null, and that is what makes the check, delete and clean
            // handlers do nothing.
            _items = null;
            if (_logs == null || _logs.Count == 0) return;
            LogItems = CreateList(_logs);
            LogList.Content = LogItems;
        }

        #endregion

        #region variable

        /// <summary>
        /// log item list
        /// </summary>
        private List<LogItem> _items = null;

        /// <summary>
        /// log class  list
        /// </summary>
        private List<LogInfo> _logs = null;

        #endregion
    }
}
