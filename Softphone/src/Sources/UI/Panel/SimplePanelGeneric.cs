/*
 * Wraps a panel object in a frame that puts a localized title row above the panel's own grid,
 * places that frame in the main window grid and builds its left-menu tab. The panel is reached
 * through dynamic binding, so its GridContent and Resize are looked up at run time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using softphone;
using softphone.UIElementEdit;

namespace Softphone.Sources.UI.Panel
{
    /// <summary>
    /// Cadre d'un panneau dans la fenêtre principale : son titre, le panneau, et son onglet du menu de gauche.
    /// The panel is any object with a Grid GridContent and a Resize().
    /// </summary>
    public class SimplePanelGeneric
    {
        /// <summary>
        /// Because this is dynamic, a panel without GridContent or Resize makes the constructor or
        /// Resize throw a runtime binder error rather than fail to compile.
        /// </summary>
        private readonly dynamic _panel;
        private readonly TextBlock _title;

        public SimplePanelGeneric(string tabName, bool visible, MenuLeft.NameElement name, object panel)
        {
            _panel = panel;
            _title = new TextBlock
            {
                Text = Tools.Inst.GetStringDB(Tools.table.language, tabName),
                Foreground = ColorEdit.Primary,
                FontWeight = FontWeights.Medium,
                FontFamily = (FontFamily)Application.Current.Resources["Montserrat"],
                Margin = new Thickness(20, 10, 0, 10)
            };
            // Row 0 sizes to the title and row 1 takes the rest of the height for the panel
            // content.
            GridContent = new Grid { Background = ColorEdit.Beige, Visibility = visible ? Visibility.Visible : Visibility.Collapsed };
            GridContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridContent.RowDefinitions.Add(new RowDefinition());
            GridContent.Children.Add(_title);
            UIElement content = _panel.GridContent;
            Grid.SetRow(content, 1);
            GridContent.Children.Add(content);
            // The frame goes in row 1 of the parent window grid and spans its columns 2 and 3.
            Grid.SetRow(GridContent, 1);
            Grid.SetColumn(GridContent, 2);
            Grid.SetColumnSpan(GridContent, 2);
            MenuLeftTab = new MenuLeft.Tab(_title.Text, name, GridContent);
            // Sets the initial title font size and lets the panel size its own content.
            Resize();
        }

        public Grid GridContent { get; }

        public MenuLeft.Tab MenuLeftTab { get; }

        public void Resize()
        {
            // The title size is the panel title setting multiplied by the current zoom, and the
            // same call is passed on to the panel.
            _title.FontSize = Tools.Inst.GetDoubleDB("panel_title_font_size") * Tools.Inst.GetZoom();
            _panel.Resize();
        }
    }
}
