/*
 * Adds RowClicked and RowDoubleClick events to a DataGrid by timing left-button releases on rows.
 * A release on the same row within 500 ms of the previous release raises RowDoubleClick; any other
 * release raises RowClicked. The last row and the time of the last release are the only state kept
 * between clicks.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A DataGrid that tells a click on a row from a double click.
    /// </summary>
    public class DoubleClickDataGrid : DataGrid
    {
        private const double DoubleClickMilliseconds = 500;

        private DataGridRow lastRow;
        private DateTime lastClick;

        public event EventHandler<DataGridRowClickedArgs> RowClicked;
        public event EventHandler<DataGridRowClickedArgs> RowDoubleClick;

        public DoubleClickDataGrid()
        {
            this.LoadingRow += (sender, e) =>
            {
                // Rows can be loaded again, so the handler is removed before it is added; this way
                // no row ever gets it twice.
                e.Row.MouseLeftButtonUp -= this.Row_MouseLeftButtonUp;
                e.Row.MouseLeftButtonUp += this.Row_MouseLeftButtonUp;
            };
        }

        private void Row_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            DateTime now = DateTime.Now;
            bool isDoubleClick = row == this.lastRow && (now - this.lastClick).TotalMilliseconds <= DoubleClickMilliseconds;
            // After a double click lastRow resets to null. For releases at 0, 300 and 600 ms on
            // one row, this raises a click, then a double click, then a click again.
            this.lastRow = isDoubleClick ? null : row;
            this.lastClick = now;

            EventHandler<DataGridRowClickedArgs> handler = isDoubleClick ? this.RowDoubleClick : this.RowClicked;
            if (handler != null)
            {
                handler(this, new DataGridRowClickedArgs(row));
            }
        }
    }
}
