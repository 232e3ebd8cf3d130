/*
 * Lays out sort column headers side by side in a beige grid, one column per SortCol at that
 * header's width. Clicking a sortable header advances that column's state and calls its sort
 * function, then marks every other column unsorted, so at most one arrow shows. If that click
 * cycles the column back to unsorted, the first column is advanced and its sort function called
 * instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using softphone.UIElementEdit;

namespace Softphone.Sources.UI.Elements
{
    internal class SortBar
    {
        private Grid _gridContent = new ();
        public Grid GridContent
        {
            get => _gridContent;
            set => _gridContent = value;
        }
        private List<SortCol> _sortColList = new ();

        public SortBar(List<SortCol> _lst_col)
        {
            _sortColList = _lst_col;

            GridContent.Background = ColorEdit.Beige;
            int i = 0;
            _sortColList.ForEach(item =>
            {
                if (item.FunctionSort != null)
                {
                    // Only headers with a sort function react to clicks; the rest are
                    // display-only.
                    item.GridContent.MouseLeftButtonUp += Grid_content_MouseLeftButtonUp;
                }
                GridContent.ColumnDefinitions.Add(new ColumnDefinition());
                GridContent.ColumnDefinitions.Last().Width = item.WidthCol;
                GridContent.Children.Add(item.GridContent);
                Grid.SetColumn(item.GridContent, i++);
            });

            Resize();
        }

        private void Grid_content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Grid tmp_grid = (Grid)sender;
            // Relies on each SortCol storing itself in its grid's Tag.
            SortCol tmp_col = (SortCol)tmp_grid.Tag;
            tmp_col.StateNext();
            tmp_col.SetSortCol();

            _sortColList.ForEach(item =>
            {
                if (!item.Equals(tmp_col))
                {
                    // Setting the state directly only hides their arrows; their sort functions are
                    // not called.
                    item.state_sort = softphone.StateCol.no_sort;
                }
            });
            if (_sortColList.TrueForAll(item => item.state_sort == softphone.StateCol.no_sort))
            {
                // Example: a column clicked from descending to no_sort leaves all columns
                // unsorted, so the first column moves to its next state and sorts. If the clicked
                // column was the first one, it goes straight to ascending.
                _sortColList.First().StateNext();
                _sortColList.First().SetSortCol();
            }
        }

        public void Resize()
        {
            _sortColList.ForEach(item =>
            {
                item.Resize();
            });
        }
    }
}
