/*
 * Shows one log entry as a row with a checkbox and an editable remark. The constructor stores the
 * entry, and OnLoaded copies its action, time and remark into the text boxes. The checkbox
 * handlers keep a private flag in step with the box, and CheckState lets a parent read that flag
 * or set both the flag and the box. When the remark box loses focus holding new, non-empty text,
 * the entry's Remark is changed in place and UpdateLogEvent passes that same entry object to
 * subscribers.
 */
using PhonebookServer.Lang;
using PhonebookServer.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PhonebookServer.Views.custom
{
    /// <summary>
    /// LogItem.xaml 的交互逻辑
    /// </summary>
    public partial class LogItem : UserControl
    {
        public LogItem(DataAPI.LogInfo loginfo)
        {
            Log = loginfo;
            InitializeComponent();
        }
        public DataAPI.LogInfo Log { get; private set; }
        /// <summary>
        /// 窗口加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A null entry leaves the three text boxes with whatever the XAML gives them.
            if (Log != null)
            {
                ActionTBox.Text = Log.Action;
                TimeTbox.Text = Log.CreateTime;
                RemarkTBox.Text = Log.Remark;
            }
        }

        #region 日志勾选状态处理
        private bool _check = false;
        /// <summary>
        /// 勾选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Check(object sender, EventArgs e)
        {
           _check = true;
        }

        /// <summary>
        /// 取消勾选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnCheck(object sender, EventArgs e)
        {
            _check = false;
        }

        /// <summary>
        /// 日志勾选状态
        /// </summary>
        public bool CheckState
        {
            get { return _check; }
            // The flag is written first and then pushed to the checkbox, so a change made from
            // code also shows on screen.
            set { _check = value; Chk.IsChecked = _check;  }
        }
        #endregion

        #region 日志备注
        /// <summary>
        /// 日志备注修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text is ignored, so clearing the box never clears a stored remark, and
            // unchanged text raises no event; with Remark "a", typing "a" does nothing, while
            // typing "b" sets Remark to "b" and fires the event.
            if(RemarkTBox.Text.Length>0 && RemarkTBox.Text != Log.Remark)
            {
                Log.Remark = RemarkTBox.Text;
                UpdateLogEvent(Log);
            }
        }
        public delegate void UpdateLogHandler(DataAPI.LogInfo log);
        /// <summary>
        /// 更新日志的事件
        /// </summary>
        public event UpdateLogHandler UpdateLogEvent;
        #endregion
    }
}
