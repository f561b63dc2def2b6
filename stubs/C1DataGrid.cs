// Stand-in for ComponentOne's C1.WPF.DataGrid, which no registry here serves: WPF's own DataGrid
// under C1's XAML namespace, with the members and events that the phone book page uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Threading;
using WpfControls = System.Windows.Controls;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.DataGrid")]

namespace C1.WPF.DataGrid
{
    public class C1DataGrid : WpfControls.DataGrid
    {
        /// <summary>
        /// Raised when a new row's edit is committed; setting Cancel drops the row.
        /// </summary>
        public event EventHandler<DataGridEndingNewRowEventArgs> CommittingNewRow;

        public new event EventHandler<DataGridBeginningEditEventArgs> BeginningEdit;

        /// <summary>
        /// Raised after a cell's edit has been written to the bound item.
        /// </summary>
        public event EventHandler<DataGridCellEventArgs> CommittedEdit;

        public new object[] SelectedItems
        {
            get { return base.SelectedItems.Cast<object>().ToArray(); }
        }

        public DataGridSelection Selection
        {
            get { return new DataGridSelection(this); }
        }

        protected override void OnBeginningEdit(WpfControls.DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            BeginningEdit?.Invoke(this, new DataGridBeginningEditEventArgs());
        }

        protected override void OnCellEditEnding(WpfControls.DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            // The binding writes the value only after this event, so CommittedEdit follows it.
            if (!e.Cancel && e.EditAction == WpfControls.DataGridEditAction.Commit)
                Dispatcher.BeginInvoke(new Action(() => CommittedEdit?.Invoke(this, new DataGridCellEventArgs())), DispatcherPriority.Background);
        }

        protected override void OnRowEditEnding(WpfControls.DataGridRowEditEndingEventArgs e)
        {
            base.OnRowEditEnding(e);
            if (e.EditAction == WpfControls.DataGridEditAction.Commit && e.Row.IsNewItem)
            {
                DataGridEndingNewRowEventArgs args = new DataGridEndingNewRowEventArgs(new DataGridRow(e.Row.Item));
                CommittingNewRow?.Invoke(this, args);
                // A cancelled new row is dropped, once WPF has finished ending this edit.
                if (args.Cancel)
                {
                    e.Cancel = true;
                    Dispatcher.BeginInvoke(new Action(() => CancelEdit(WpfControls.DataGridEditingUnit.Row)), DispatcherPriority.Background);
                }
            }
        }
    }

    public class DataGridTextColumn : WpfControls.DataGridTextColumn
    {
        public string GetColumnText()
        {
            return Header == null ? string.Empty : Header.ToString();
        }
    }

    public class DataGridRow
    {
        public DataGridRow(object dataItem)
        {
            DataItem = dataItem;
        }

        public object DataItem { get; private set; }
    }

    public class DataGridCell
    {
        public DataGridCell(WpfControls.DataGridCellInfo info)
        {
            Column = info.Column as DataGridTextColumn;
            Row = new DataGridRow(info.Item);
        }

        public DataGridTextColumn Column { get; private set; }

        public DataGridRow Row { get; private set; }
    }

    public class DataGridSelection
    {
        private readonly C1DataGrid grid;

        public DataGridSelection(C1DataGrid grid)
        {
            this.grid = grid;
        }

        public IEnumerable<DataGridCell> SelectedCells
        {
            get { return grid.SelectedCells.Select(info => new DataGridCell(info)).ToList(); }
        }
    }

    public class DataGridEndingNewRowEventArgs : EventArgs
    {
        public DataGridEndingNewRowEventArgs(DataGridRow newRow)
        {
            NewRow = newRow;
        }

        public DataGridRow NewRow { get; private set; }

        public bool Cancel { get; set; }
    }

    public class DataGridBeginningEditEventArgs : EventArgs
    {
    }

    public class DataGridCellEventArgs : EventArgs
    {
    }
}
