/*
 * One header cell of a sort bar: a title across a two-column grid, with a sort arrow in the narrow
 * right column. StateNext cycles the state from no_sort to ascending to descending and back, and
 * the state_sort setter shows, hides or flips the arrow to match. SetSortCol passes the current
 * state to the supplied sort delegate. The grid's Tag points back to this object, so a click
 * handler that only has the grid can reach it. Hover handlers are attached only when a delegate
 * exists.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using softphone;
using static softphone.Tools;
using softphone.UIElementEdit;
using System.Windows.Media;

namespace Softphone.Sources.UI.Elements
{
    internal class SortCol
    {
        private GridLength width_col;
        private sort_col fnct_sort;
        private Viewbox img_sort;
        private StateCol _state_sort;
        private Grid _gridContent = new ();
        private TextBlock title_col = new ();

        public Grid GridContent
        {
            get => _gridContent;
            set => _gridContent = value;
        }
        public sort_col FunctionSort
        {
            get => fnct_sort;
            set => fnct_sort = value;
        }
        public GridLength WidthCol
        {
            get => width_col;
            set => width_col = value;
        }

        /// <summary>
        /// The setter uses img_sort, so it may only run after the constructor has created the
        /// image.
        /// </summary>
        public softphone.StateCol state_sort
        {
            get => _state_sort;
            set
            {
                if (value == StateCol.no_sort)
                {
                    img_sort.Visibility = Visibility.Hidden;
                }
                else
                {
                    img_sort.Visibility = Visibility.Visible;
                    // Rotating about the centre keeps the flipped arrow in the same spot:
                    // ascending uses 0°, descending 180°.
                    img_sort.RenderTransformOrigin = new Point(0.5, 0.5);
                    if (value == StateCol.ascending)
                    {
                        img_sort.RenderTransform = new RotateTransform(0);
                    }
                    else
                    {
                        img_sort.RenderTransform = new RotateTransform(180);
                    }
                }
                _state_sort = value;
            }
        }

        public SortCol(string _title_col, GridLength _width_col, sort_col _fnct_sort)
        {
            fnct_sort = _fnct_sort;
            width_col = _width_col;

            // A brush, even a colourless one, makes the whole cell hit-testable, so mouse events
            // fire over its empty areas and not only over the text and image.
            GridContent.Background = new SolidColorBrush();

            if (fnct_sort != null)
            {
                GridContent.MouseEnter += Grid_content_MouseEnter;
                GridContent.MouseLeave += Grid_content_MouseLeave;
            }

            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            // The arrow column is 30 pixels scaled by zoom, so a zoom of 1.5 gives 45. The title
            // column takes the remaining space.
            GridContent.ColumnDefinitions.Last().Width = new GridLength(30 * Inst.GetZoom(), GridUnitType.Pixel);
            GridContent.Tag = this;


            img_sort = Inst.GetViewbox("sort");
            img_sort.Visibility = Visibility.Hidden;
            img_sort.Margin = Inst.GetThicknessDB("call_history_panel_img_sort_margin");
            Grid.SetColumn(img_sort, 1);
            GridContent.Children.Add(img_sort);

            title_col.HorizontalAlignment = HorizontalAlignment.Center;
            title_col.VerticalAlignment = VerticalAlignment.Center;
            title_col.TextTrimming = TextTrimming.CharacterEllipsis;
            // Spanning both columns centres the title over the whole cell; being added after the
            // image, it draws above it.
            Grid.SetColumnSpan(title_col, 2);

            title_col.Text = _title_col;
            // A title equal to the language table's sort_bar_delete_all entry is drawn in red at
            // medium weight.
            if (_title_col.Equals(Inst.GetStringDB(table.language, "sort_bar_delete_all")))
            {
                title_col.Foreground = ColorEdit.Red;
                title_col.FontWeight = FontWeights.Medium;
            }
            GridContent.Children.Add(title_col);
            Resize();
        }

        /// <summary>
        /// A state outside these three leaves the value unchanged.
        /// </summary>
        public void StateNext()
        {
            if (state_sort == softphone.StateCol.no_sort)
            {
                state_sort = softphone.StateCol.ascending;
            }
            else if (state_sort == softphone.StateCol.ascending)
            {
                state_sort = softphone.StateCol.descending;
            }
            else if (state_sort == softphone.StateCol.descending)
            {
                state_sort = softphone.StateCol.no_sort;
            }
        }

        public void SetSortCol()
        {
            // With no delegate, nothing happens.
            fnct_sort?.Invoke(state_sort);
        }

        private void Grid_content_MouseLeave(object sender, MouseEventArgs e)
        {
            GridContent.Background = ColorEdit.Beige;
        }

        private void Grid_content_MouseEnter(object sender, MouseEventArgs e)
        {
            GridContent.Background = ColorEdit.Beige;
        }

        public void Resize()
        {
            // Recomputed on each call, so it follows zoom changes made after construction.
            title_col.FontSize = Inst.GetDoubleDB("call_history_panel_sort_bar_title_font_size") * Inst.GetZoom();
        }
    }
}
