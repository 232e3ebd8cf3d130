/*
 * Draws a rounded bar between two labels: the current value on the left, a white track, a dark
 * fill proportional to the value, and the maximum on the right. The grid has fixed 30-pixel label
 * columns at both ends and two star columns in between, whose weights split the track into its
 * filled and empty parts. Intitialize writes the values and the ratio, or hides the bar for
 * out-of-range input. The size handler keeps the ends fully round, and Resize applies the zoomed
 * font size.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using softphone.UIElementEdit;
using static softphone.Tools;

namespace Softphone.Sources.UI.Elements
{
    internal class ProgressBar
    {
        private Grid _gridContent;
        private Rectangle rectangle_back;
        private Rectangle rectangle_fore;
        private TextBlock text_nb;
        private TextBlock text_max;

        public Grid GridContent
        {
            get => _gridContent;
            set => _gridContent = value;
        }

        public ProgressBar()
        {
            GridContent = new Grid();
            // Columns: 0 holds the value label, 1 the filled part, 2 the empty remainder, and 3
            // the maximum label.
            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Last().Width = new GridLength(30, GridUnitType.Pixel);
            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Last().Width = new GridLength(30, GridUnitType.Pixel);
            GridContent.SizeChanged += Grid_content_SizeChanged;
            GridContent.Margin = new Thickness(0, 10, 0, 10);

            text_nb = new TextBlock()
            {
                Margin = new Thickness(0, 0, 5, 0),
                Foreground = ColorEdit.White,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Left in column 0 and right-aligned, so the value sits against the left end of the
            // bar.
            GridContent.Children.Add(text_nb);

            text_max = new TextBlock()
            {
                Margin = new Thickness(5, 0, 0, 0),
                Foreground = ColorEdit.White,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            GridContent.Children.Add(text_max);
            Grid.SetColumn(text_max, 3);

            rectangle_back = new Rectangle()
            {
                Fill = ColorEdit.White
            };
            GridContent.Children.Add(rectangle_back);
            Grid.SetColumn(rectangle_back, 1);
            // The white track spans both star columns, so it always covers the whole bar width.
            Grid.SetColumnSpan(rectangle_back, 2);

            rectangle_fore = new Rectangle()
            {
                Fill = ColorEdit.Anthracite
            };
            // Added after the track so it draws on top. Being confined to column 1, its width
            // follows the star weight set in Intitialize.
            GridContent.Children.Add(rectangle_fore);
            Grid.SetColumn(rectangle_fore, 1);
        }

        private void Grid_content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // A radius of half the height gives semicircular ends: a height of 20 gives a
                // radius of 10.
                rectangle_fore.RadiusX = e.NewSize.Height / 2;
                rectangle_fore.RadiusY = e.NewSize.Height / 2;

                rectangle_back.RadiusX = e.NewSize.Height / 2;
                rectangle_back.RadiusY = e.NewSize.Height / 2;
            }
        }

        public void Resize()
        {
            // Font size is only set here, so the labels keep the default size until Resize is
            // called.
            text_nb.FontSize = Inst.GetDoubleDB("progress_bar_font_size") * Inst.GetZoom();
            text_max.FontSize = Inst.GetDoubleDB("progress_bar_font_size") * Inst.GetZoom();
        }

        public void Intitialize(double nb, double max)
        {
            // Accepts 0 ≤ nb ≤ max with max > 0. For 3 of 4, column 1 gets weight 0.75 and column
            // 2 gets 0.25, so the fill covers three quarters of the track. nb = 0 gives no fill.
            // Any other input hides the bar but keeps its space in layout.
            if ((nb <= max) && (nb >= 0) && (max > 0))
            {
                GridContent.Visibility = Visibility.Visible;

                text_nb.Text = nb.ToString();
                text_max.Text = max.ToString();

                GridContent.ColumnDefinitions.ElementAt(1).Width = new GridLength(nb / max, GridUnitType.Star);
                GridContent.ColumnDefinitions.ElementAt(2).Width = new GridLength(1 - (nb / max), GridUnitType.Star);
            }
            else
            {
                GridContent.Visibility = Visibility.Hidden;
            }
        }
    }
}
