/*
 * Event data that carries the DataGrid row that was clicked, fixed when the args are created.
 */
using System;
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public class DataGridRowClickedArgs : EventArgs
    {
        public DataGridRowClickedArgs(DataGridRow row)
        {
            this.Row = row;
        }

        public DataGridRow Row { get; private set; }
    }
}
