/*
 * Returns a new Border with the given fill, outline brush, corner radius and a uniform outline
 * thickness that defaults to zero, with no child set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Softphone.Sources.UI.Elements
{
    public class BorderRadius
    {
        public Border GetCustomBorder(Brush background, Brush borderBrush, CornerRadius radius, double thickness = 0)
        {
            return new Border
            {
                Background = background,
                BorderBrush = borderBrush,
                CornerRadius = radius,
                BorderThickness = new Thickness(thickness)
            };
        }
    }
}
