using System.Windows;
using softphone;

namespace Softphone.Sources.UI.Panel
{
    /// <summary>
    /// Cadre d'un panneau qui peut être affiché avant que le menu de gauche existe (Show).
    /// </summary>
    public class DoublePanelGeneric : SimplePanelGeneric
    {
        public DoublePanelGeneric(string tabName, bool visible, MenuLeft.NameElement name, object panel) : base(tabName, visible, name, panel)
        {
        }

        /// <summary>
        /// This only makes the content visible; it selects no tab.
        /// </summary>
        public void Show()
        {
            GridContent.Visibility = Visibility.Visible;
        }
    }
}
