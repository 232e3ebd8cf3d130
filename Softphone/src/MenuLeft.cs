/*
 * Builds the left navigation column from a list of tabs, each pairing a clickable entry with the
 * panel grid it shows. Clicking an entry calls SelectTab. SelectTab makes only the chosen panel
 * visible, clears that tab's counter, tells the CallPanel which tab is active and, for voicemail
 * and history, asks ManagePanel to reload them. Resize scales the column width and each tab's
 * height and font from database values times the zoom factor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using jalnorel;
using Softphone.Sources.Calls;
using softphone.UIElementEdit;

namespace softphone
{
    /// <summary>
    /// Menu de gauche : un onglet par panneau ; choisir un onglet affiche son panneau et cache les autres.
    /// </summary>
    public class MenuLeft
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(MenuLeft)));

        /// <summary>
        /// Each value's name is also the icon key, through ToString in Tab's constructor.
        /// </summary>
        public enum NameElement { setting, dial, mevo, call_history, directory, fax, supervision }

        /// <summary>
        /// Un onglet : son entrée dans le menu (GridContent) et le panneau qu'il affiche (Panel).
        /// </summary>
        public class Tab
        {
            private readonly TextBlock _text;
            private readonly TextBlock _marker = new TextBlock { Foreground = ColorEdit.White, Margin = new Thickness(6, 0, 6, 0) };
            private readonly Border _markerBorder;
            private int _markerCount;

            public Tab(string text, NameElement name, Grid panel)
            {
                Name = name;
                Panel = panel;
                _text = new TextBlock { Text = text, Foreground = ColorEdit.Anthracite, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
                // The icon is looked up by the enum name; for example NameElement.fax gives "fax".
                Viewbox icon = Tools.Inst.GetViewbox(name.ToString());
                icon.HorizontalAlignment = HorizontalAlignment.Center;
                StackPanel stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                stack.Children.Add(icon);
                stack.Children.Add(_text);
                // A Transparent background, unlike a null one, is hit-testable in WPF, so clicks
                // on empty space inside the entry still count.
                GridContent = new Grid { Cursor = Cursors.Hand, Background = Brushes.Transparent, ToolTip = text };
                GridContent.Children.Add(stack);
                // The counter badge sits in the top-right corner over the entry and starts
                // collapsed.
                _markerBorder = new Border { Child = _marker, Background = ColorEdit.Red, CornerRadius = new CornerRadius(8), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 5, 5, 0), Visibility = Visibility.Collapsed };
                GridContent.Children.Add(_markerBorder);
            }

            /// <summary>Le nombre de nouveautés du panneau (appels manqués, messages, fax), affiché sur l'onglet tant qu'il n'est pas ouvert.</summary>
            public int Marker
            {
                get => _markerCount;
                set
                {
                    // The badge shows the number for any positive count; zero or a negative count
                    // hides it.
                    _markerCount = value;
                    _marker.Text = value.ToString();
                    _markerBorder.Visibility = value > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Selection is read from the panel's visibility, so it follows anything that shows or
            /// hides that panel.
            /// </summary>
            public bool IsSelected => Panel.Visibility == Visibility.Visible;

            public NameElement Name { get; }

            public Grid Panel { get; }

            public Grid GridContent { get; }

            /// <summary>
            /// SelectTab calls this for every tab, with true for only the chosen one. Opening a tab
            /// resets its counter to zero.
            /// </summary>
            internal void Select(bool selected)
            {
                GridContent.Background = selected ? ColorEdit.PrimaryTransparent : Brushes.Transparent;
                Panel.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
                if (selected)
                {
                    Marker = 0;
                }
            }

            internal void Resize()
            {
                GridContent.Height = Tools.Inst.GetDoubleDB("menu_left_tab_height") * Tools.Inst.GetZoom();
                _text.FontSize = _marker.FontSize = Tools.Inst.GetDoubleDB("menu_left_tab_font_size") * Tools.Inst.GetZoom();
            }
        }

        private readonly Grid _gridMain;
        private readonly List<Tab> _tabs;
        private readonly CallPanel _callPanel;
        private readonly ManagePanel _manage;

        public MenuLeft(Grid gridMain, List<Tab> tabs, CallPanel callPanel, ManagePanel manage)
        {
            _gridMain = gridMain;
            _tabs = tabs;
            _callPanel = callPanel;
            _manage = manage;

            StackPanel stack = new StackPanel();
            foreach (Tab tab in _tabs)
            {
                // Each handler captures its own tab, because foreach declares a fresh variable on
                // each iteration.
                tab.GridContent.MouseLeftButtonUp += (sender, e) => SelectTab(tab.Name);
                stack.Children.Add(tab.GridContent);
            }

            GridContent = new Grid { Background = ColorEdit.White };
            GridContent.Children.Add(new ScrollViewer { Content = stack, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            // The menu sits under the header, in rows 1 and 2 of the first column, whose width
            // Resize sets.
            Grid.SetRow(GridContent, 1);
            Grid.SetRowSpan(GridContent, 2);
            Grid.SetColumn(GridContent, 0);
            Resize();
        }

        public Grid GridContent { get; }

        /// <summary>
        /// L'onglet affiché.
        /// </summary>
        public NameElement NameActiveCall { get; private set; }

        public NameElement GetTabSelected() => NameActiveCall;

        public void SelectTab(NameElement name)
        {
            Message.Debug("(MenuLeft::SelectTab) " + name);
            NameActiveCall = name;
            // Every tab is told whether it is the chosen one, so at most one panel stays visible.
            // A name that matches no tab hides them all.
            _tabs.ForEach(tab => tab.Select(tab.Name == name));
            _callPanel.Refresh(name);
            if (name == NameElement.call_history || name == NameElement.mevo)
            {
                // Only the voicemail and history tabs trigger a reload when opened.
                _manage.RefreshMevoHistory();
            }
        }

        public void Resize()
        {
            // The first column of the main grid belongs to the menu; its width is menu_left_width
            // times the zoom.
            _gridMain.ColumnDefinitions.First().Width = new GridLength(Tools.Inst.GetDoubleDB("menu_left_width") * Tools.Inst.GetZoom());
            _tabs.ForEach(tab => tab.Resize());
        }
    }
}
