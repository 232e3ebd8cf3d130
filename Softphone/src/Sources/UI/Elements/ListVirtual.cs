/*
 * Virtualizes a vertical list of fixed-height grids inside a scroll viewer. Only the items that
 * fit in the visible area are put in the stack panel, and a blank spacer grid at the top stands in
 * for the items scrolled past. The panel height is set to the sum of all item heights, so the
 * scroll bar reflects the whole list. Initialize attaches the scroll and load handlers and Clear
 * detaches them. Each scroll change calls Refresh with the new offset to rebuild the visible
 * slice, and Resize recomputes the total height.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static softphone.Tools;

namespace Softphone.Sources.UI.Elements
{
    public class ListVirtual
    {
        private bool isInit;
        private List<Grid> itemList;

        private Grid _gridContent = new ();
        public Grid GridContent
        {
            get => _gridContent;
            set => _gridContent = value;
        }

        private StackPanel stack = new ();
        private ScrollViewer scroll = new ();
        public ScrollViewer Scroll
        {
            get => scroll;
            set => scroll = value;
        }
        /// <summary>
        /// Spacer that is always the first child; its height equals the combined height of the
        /// items above the visible slice.
        /// </summary>
        private Grid up_empty = new ();

        public ListVirtual()
        {
            stack.Children.Add(up_empty);

            scroll.Content = stack;
            scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            GridContent.Children.Add(scroll);
            GridContent.ShowGridLines = Inst.showGridLines;            
            stack.VerticalAlignment = VerticalAlignment.Top;
        }

        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Refresh(e.VerticalOffset);
        }

        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh(0);
        }

        public void Initialize(List<Grid> _lst_item)
        {
            // An empty list is ignored, leaving any previous items and handlers in place.
            if (_lst_item.Count() > 0)
            {
                // Clearing first detaches the handlers, so re-initializing does not subscribe them
                // twice.
                if (isInit)
                    Clear();

                itemList = _lst_item;
                scroll.ScrollChanged += Scroll_ScrollChanged;
                scroll.Loaded += Scroll_Loaded;
                stack.Height = GetTotalHeight();
                isInit = true;

                Refresh(0);
            }
        }

        public void Clear()
        {
            if (isInit)
            {
                stack.Children.Clear();
                itemList.Clear();
                scroll.ScrollChanged -= Scroll_ScrollChanged;
                scroll.Loaded -= Scroll_Loaded;
                stack.Height = 0;
                isInit = false;
            }
        }

        public void Resize()
        {
            if (isInit)
            {
                stack.Height = GetTotalHeight();
            }
        }

        private double GetTotalHeight()
        {
            double height = 0;
            itemList.ForEach(item =>
            {
                height += HeightWithMargin(item);
            });

            return height;
        }

        /// <summary>
        /// Items need an explicit Height: an unset Height is NaN and would turn every sum NaN.
        /// </summary>
        private double HeightWithMargin(Grid item) => item.Height + item.Margin.Top + item.Margin.Bottom;

        /// <summary>
        /// Example: items 50 high with no margin and offset 120. Then 50&lt;120 gives start 1, and
        /// 100&lt;120 gives start 2. 150&lt;120 fails, so it returns 100 and start 2, which is the
        /// partly visible first item.
        /// </summary>
        private double HeightUpEmpty(double vertical_offset, ref int start)
        {
            double res = 0;

            start = 0;
            foreach (var item in itemList)
            {
                if (res + HeightWithMargin(item) < vertical_offset)
                {
                    start++;
                    res += HeightWithMargin(item);
                }
                else
                {
                    break;
                }
            }
            return res;
        }

        public void Refresh(double vertical_offset)
        {
            int count = 0;
            int start = 0;
            double height = 0;

            if (isInit)
            {
                // The visible slice is rebuilt from scratch each time, and the spacer is re-added
                // first so it stays above the items.
                stack.Children.Clear();
                stack.Children.Add(up_empty);

                up_empty.Height = HeightUpEmpty(vertical_offset, ref start);

                // Because the test is <=, one item past the bottom edge is added. With the example
                // above and a 200-high viewport, items 2 to 6 are shown. Before layout,
                // ActualHeight is 0, so a single item is added.
                while ((height <= GridContent.ActualHeight) && (start + count < itemList.Count()))
                {
                    height += HeightWithMargin(itemList.ElementAt(start + count));
                    stack.Children.Add(itemList.ElementAt(start + count));
                    count++;
                }
            }
        }
    }
}
