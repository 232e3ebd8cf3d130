/*
 * Builds a small popup telling the user that the network connection is lost and that reconnection
 * is pending. The constructor calls InitializeControls to create the controls and then SetControls
 * to lay them out, and SetControls calls Resize, which scales the popup and its fonts by the zoom
 * from Tools.Inst. Texts come from the language table, and sizes come from stored values read
 * through GetDoubleDB. Show clears the error text and reveals the inherited backdrop, and the
 * cancel handler unchecks the checkbox before hiding the popup.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using jalnorel.WebServices;
using Softphone.Sources.UI.Elements;
using softphone.UIElementEdit;

namespace softphone
{
    /// <summary>
    /// Class de la popup de perte de connexion.
    /// </summary>
    public class LostConnectionPopUp : PopUpGeneric
    {
        #region Variables

        /// <summary>
        /// Root layout: a 30-pixel title row above a body row that takes the remaining height.
        /// </summary>
        private Grid grid_form;
        private Grid grid_user_info;
        /// <summary>
        /// Holds the reconnection message in its single column.
        /// </summary>
        Grid grid_line_0;
        Grid grid_line_1;
        private Border rectangle_title;
        private TextBlock textblock_add_contact;

        TextBlock textblock_share_contact;
        CheckBox checkbox_share_contact;

        /// <summary>
        /// Error text that SetErrorMessage fills and that Resize scales.
        /// </summary>
        private TextBlock textblock_error;
        #endregion Variables

        #region Contruct

        /// <summary>
        /// Appel event
        /// </summary>     
        public void InitializeControls()
        {
            grid_form = new Grid();
            grid_user_info = new Grid();
            grid_line_0 = new Grid();
            grid_line_1 = new Grid();
            textblock_share_contact = new TextBlock();
            // White banner rounded on its two top corners only.
            rectangle_title = new BorderRadius().GetCustomBorder(Brushes.White, 
                Brushes.White, new CornerRadius(10, 10, 0, 0));
            textblock_add_contact = new TextBlock();

            textblock_share_contact = new TextBlock();
            checkbox_share_contact = new CheckBox();

            textblock_error = new TextBlock();
        }

        /// <summary>
        /// Applique les controls
        /// </summary>
        public void SetControls()
        {
            grid_form.Background = ColorEdit.Beige;

            grid_form.RowDefinitions.Add(new RowDefinition());
            // A fixed height of 30 pixels is not scaled by Resize, unlike the popup size and the
            // fonts.
            grid_form.RowDefinitions.Last().Height = new GridLength(30, GridUnitType.Pixel);
            grid_form.RowDefinitions.Add(new RowDefinition());
            grid_form.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);

            Grid.SetRow(rectangle_title, 0);
            grid_form.Children.Add(rectangle_title);

            // Title text from the language table, centred vertically in the 30-pixel row.
            textblock_add_contact.Text = Tools.Inst.GetStringDB(Tools.table.language, "network_problem");
            textblock_add_contact.Foreground = ColorEdit.Primary;
            textblock_add_contact.VerticalAlignment = VerticalAlignment.Center;
            textblock_add_contact.Margin = new Thickness(30, 0, 0, 0);
            Grid.SetRow(textblock_add_contact, 0);
            grid_form.Children.Add(textblock_add_contact);

            grid_user_info.Background = ColorEdit.Beige;
            grid_user_info.Margin = new Thickness(20, 0, 10, 0);
            Grid.SetRow(grid_user_info, 1);
            grid_form.Children.Add(grid_user_info);

            grid_line_0.ColumnDefinitions.Add(new ColumnDefinition());

            // Main message of the popup, read from the language table.
            textblock_share_contact.Text = Tools.Inst.GetStringDB(Tools.table.language, "reconnection_pending");
            textblock_share_contact.Margin = new Thickness(10, 0, 0, 10);
            textblock_share_contact.VerticalAlignment = VerticalAlignment.Center;
            // This size is not multiplied by the zoom, so unlike the title and error fonts it does
            // not follow Resize.
            textblock_share_contact.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            grid_line_0.Children.Add(textblock_share_contact);
            Grid.SetColumn(textblock_share_contact, 0);

            // grid_user_info defines no rows, so WPF puts this line and the next one in its single
            // implicit row.
            Grid.SetRow(grid_line_0, 0);
            grid_user_info.Children.Add(grid_line_0);

            grid_line_0.VerticalAlignment = VerticalAlignment.Center;
            grid_line_1.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetRow(grid_line_1, 1);
            grid_user_info.Children.Add(grid_line_1);

            // Unlike InformationPopUp, the form goes straight into GridContent, which is given a
            // white background.
            this.GridContent.Children.Add(this.grid_form);
            this.GridContent.Background = System.Windows.Media.Brushes.White;

            // The inherited backdrop is stretched over four columns and three rows of its parent
            // grid.
            Grid.SetColumnSpan(this.GridBackground, 4);
            Grid.SetRowSpan(this.GridBackground, 3);

            // Applies the zoom-scaled sizes as the last step of the layout.
            this.Resize();
        }
        #endregion

        /// <summary>
        /// Constructor LostConnectionPopUp
        /// </summary>
        public LostConnectionPopUp()
        {
            // SetControls needs the controls that InitializeControls creates, so the order must
            // stay.
            this.InitializeControls();
            this.SetControls();
        }

        /// <summary>
        /// Applique la taille relative à la résolution d'écran
        /// </summary>
        public void Resize()
        {
            // The base size is 600 wide by 150 high, multiplied by the zoom; at a zoom of 2 that
            // gives 1200 by 300.
            this.GridContent.Height = 150 * Tools.Inst.GetZoom();
            this.GridContent.Width = 600 * Tools.Inst.GetZoom();
            // Leaves the error block visible after construction until Show hides it again.
            this.textblock_error.Visibility = Visibility.Visible;
            this.textblock_error.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size") * Tools.Inst.GetZoom();
            this.textblock_add_contact.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * Tools.Inst.GetZoom();
        }

        /// <summary>
        /// event Button cancel add Contact.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event argument.</param>
        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Resets the checkbox before hiding, so the next opening starts unchecked.
            this.checkbox_share_contact.IsChecked = false;
            this.Hide();
        }

        /// <summary>
        /// Set TextBlock error
        /// </summary>
        /// <param name="p_msg">msg to other</param>
        /// <param name="p_visible">visibilty the textblock</param>
        private void SetErrorMessage(string p_msg, bool p_visible)
        {
            this.textblock_error.Text = p_msg;
            // Hidden keeps the space of the error block, so the other controls do not move.
            this.textblock_error.Visibility = (p_visible == true ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Applique textbox.Text = string.Empty
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// Afficher la popup
        /// </summary>
        /// <param name="_button">données de supervision</param>
        public void Show(SupervisionData _button)
        {
            // Clears any earlier message each time the popup is shown.
            SetErrorMessage(string.Empty, false);

            // The backdrop is only revealed on the first Show after the popup was hidden; repeated
            // calls change nothing but IsShow.
            if (!this.IsShow)
            {
                this.GridBackground.Visibility = Visibility.Visible;
            }

            this.IsShow = true;
        }
    }
}
