/*
 * Builds a popup that explains the dynamic tags %caller%, %called% and %callid%, shows an example
 * link that uses them, and offers one cancel button to close it. The constructor runs
 * InitializeControls first and SetControls second, because SetControls styles and nests the fields
 * that InitializeControls creates; SetControls ends by calling Resize, which scales sizes by the
 * zoom factor from Tools.Inst. Labels come from the language table through Tools.Inst.GetStringDB,
 * and sizes from stored values through GetDoubleDB. Show resets the error text and reveals the
 * inherited backdrop, and the cancel button hides the popup again through the inherited Hide.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Softphone.Sources.UI.Elements;
using softphone.UIElementEdit;

namespace softphone
{
    /// <summary>
    /// Class de la popup d'informations sur les balises dynamique de la création de contact.
    /// </summary>
    public class InformationPopUp : PopUpGeneric
    {
        #region Variables

        /// <summary>
        /// Root layout of the popup: row 0 holds the white title banner and its label, row 1 holds
        /// grid_user_info.
        /// </summary>
        private Grid grid_form;
        /// <summary>
        /// Body grid with five rows: the tag explanations in row 1, the error text in row 3 and the
        /// button bar in row 4.
        /// </summary>
        private Grid grid_user_info;
        StackPanel stackPanelForm;
        /// <summary>
        /// Holds the stack of explanation lines in its first row.
        /// </summary>
        Grid grid_line_1;
        private Border rectangle_title;
        private TextBlock textBlockAddContact, textBlockError;
        StackPanel stackPanelButton;
        StackPanel stackPanel;
        
        
        /// <summary>
        /// The only button in the popup; it closes it.
        /// </summary>
        Button buttonCancel;
        #endregion Variables

        #region Contruct

        /// <summary>
        /// Appel event
        /// </summary>     
        public void InitializeControls()
        {
            // Every field must be created here before SetControls runs, since SetControls only
            // configures and nests them.
            grid_form = new Grid();
            grid_user_info = new Grid();
            stackPanelForm = new StackPanel();
            grid_line_1 = new Grid();
            // The banner is a white border rounded on its two top corners only, so it blends into
            // the top of the popup.
            rectangle_title = new BorderRadius().GetCustomBorder(Brushes.White,
                Brushes.White, new CornerRadius(10, 10, 0, 0));
            stackPanel = new StackPanel();
            textBlockAddContact = new TextBlock();
            textBlockError = new TextBlock();
            stackPanelButton = new StackPanel();
            buttonCancel = new Button();
        }

        /// <summary>
        /// Applique les controls
        /// </summary>
        public void SetControls()
        {
            grid_form.Background = ColorEdit.Beige;

            grid_form.RowDefinitions.Add(new RowDefinition());
            // Star heights 0.2 and 1 split the form height in a 0.2 : 1.2 ratio, so the title row
            // gets about one sixth of it.
            grid_form.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Star);
            grid_form.RowDefinitions.Add(new RowDefinition());
            grid_form.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);

            // Sets a height of 60 on the banner itself, inside the proportional title row.
            rectangle_title.Height = 60;
            Grid.SetRow(rectangle_title, 0);
            grid_form.Children.Add(rectangle_title);

            // The title text is looked up in the language table, so it follows the user's
            // language.
            textBlockAddContact.Text = Tools.Inst.GetStringDB(Tools.table.language, "information_sheet");
            textBlockAddContact.Foreground = ColorEdit.Primary;
            textBlockAddContact.FontWeight = FontWeights.Medium;
            textBlockAddContact.VerticalAlignment = VerticalAlignment.Center;
            textBlockAddContact.Margin = new Thickness(30, 0, 0, 0);
            Grid.SetRow(textBlockAddContact, 0);
            grid_form.Children.Add(textBlockAddContact);

            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            // Auto rows size to their content, so the 0.13 does not change this row's height.
            grid_user_info.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Auto);

            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_user_info.Background = ColorEdit.Beige;
            grid_user_info.Margin = new Thickness(20, 0, 10, 0);
            Grid.SetRow(grid_user_info, 1);
            grid_form.Children.Add(grid_user_info);



            stackPanelForm.Background = ColorEdit.Beige;
            stackPanelForm.VerticalAlignment = VerticalAlignment.Top;
            // This panel is given row 0 here but is never added to a parent in this method.
            Grid.SetRow(stackPanelForm, 0);

            grid_line_1.RowDefinitions.Add(new RowDefinition());
            grid_line_1.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_line_1.RowDefinitions.Add(new RowDefinition());
            // The 13-star row takes the remaining height below the Auto row that holds the
            // explanations.
            grid_line_1.RowDefinitions.Last().Height = new GridLength(13, GridUnitType.Star);

            stackPanel.Margin = new Thickness(10, 0, 0, 0);

            // Each explanation row is a horizontal panel of separate text blocks, so only the tag
            // and its meaning are set in medium weight.
            StackPanel stackPanel_messageRow1 = new StackPanel { Orientation = Orientation.Horizontal };
            stackPanel_messageRow1.Children.Add(new TextBlock() { Text = "Le tag ", FontSize = 18 });
            stackPanel_messageRow1.Children.Add(new TextBlock() { Text = "%caller% ", FontSize = 18, FontWeight = FontWeights.Medium });
            stackPanel_messageRow1.Children.Add(new TextBlock() { Text = "correspond à ", FontSize = 18 });
            stackPanel_messageRow1.Children.Add(new TextBlock() { Text = "l'appelant", FontWeight = FontWeights.Medium, FontSize = 18 });
            stackPanel.Children.Add(stackPanel_messageRow1);

            StackPanel stackPanel_messageRow2 = new StackPanel { Orientation = Orientation.Horizontal };
            stackPanel_messageRow2.Children.Add(new TextBlock() { Text = "Le tag ", FontSize = 18 });
            stackPanel_messageRow2.Children.Add(new TextBlock() { Text = "%called% ", FontWeight = FontWeights.Medium, FontSize = 18 });
            stackPanel_messageRow2.Children.Add(new TextBlock() { Text = "correspond à ", FontSize = 18 });
            stackPanel_messageRow2.Children.Add(new TextBlock() { Text = "l'appelé", FontWeight = FontWeights.Medium, FontSize = 18 });
            stackPanel.Children.Add(stackPanel_messageRow2);

            StackPanel stackPanel_messageRow3 = new StackPanel { Orientation = Orientation.Horizontal };
            stackPanel_messageRow3.Children.Add(new TextBlock() { Text = "Le tag ", FontSize = 18 });
            stackPanel_messageRow3.Children.Add(new TextBlock() { Text = "%callid% ", FontWeight = FontWeights.Medium, FontSize = 18 });
            stackPanel_messageRow3.Children.Add(new TextBlock() { Text = "correspond à ", FontSize = 18 });
            stackPanel_messageRow3.Children.Add(new TextBlock() { Text = "l'id de l'appel", FontWeight = FontWeights.Medium, FontSize = 18 });
            stackPanel.Children.Add(stackPanel_messageRow3);

            StackPanel stackPanel_messageRow4 = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
            // Heading above the example link, read from the language table.
            stackPanel_messageRow4.Children.Add(new TextBlock() { Text = Tools.Inst.GetStringDB(Tools.table.language, "example_sheet"), FontWeight = FontWeights.Medium, FontSize = 18 });
            stackPanel.Children.Add(stackPanel_messageRow4);

            StackPanel stackPanel_messageRow5 = new StackPanel { Orientation = Orientation.Horizontal};
            // The example shows %caller% inside a URL query string; the embedded newline splits
            // the long text over two lines.
            stackPanel_messageRow5.Children.Add(new TextBlock() { Text = 
                "https://L-ADRESSE-DE-CONNEXION-A-VOTRE-SIMPLE-CRM.com" +
                "\n/data_mining.php?envoi=1&s_tel=%caller%#searchresult", 
                FontSize = 17 });
            stackPanel.Children.Add(stackPanel_messageRow5);

            grid_line_1.Children.Add(stackPanel);
            Grid.SetRow(stackPanel, 0);
            Grid.SetRow(grid_line_1, 1);
            grid_user_info.Children.Add(grid_line_1);

            textBlockError.Foreground = ColorEdit.Red;
            // Starts from the style table's font size; Resize later replaces it with the stored
            // size multiplied by the zoom.
            textBlockError.FontSize = Tools.Inst.GetDoubleDB(Tools.table.style, "add_contact_popup_textbox_font_size");
            textBlockError.Margin = new Thickness(10, 5, 10, 10);
            textBlockError.HorizontalAlignment = HorizontalAlignment.Center;
            // Hidden still keeps the space of row 3 in the layout, so the button bar does not
            // shift when a message appears.
            textBlockError.Visibility = Visibility.Hidden;
            textBlockError.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(textBlockError, 3);
            grid_user_info.Children.Add(textBlockError);

            stackPanelButton.HorizontalAlignment = HorizontalAlignment.Right;
            stackPanelButton.Orientation = Orientation.Horizontal;
            stackPanelButton.Background = ColorEdit.Anthracite;
            stackPanelButton.Margin = new Thickness(10, 30, 10, 10);
            // This second assignment replaces the Anthracite background set a few lines above, so
            // the bar ends up Beige.
            stackPanelButton.Background = ColorEdit.Beige;

            buttonCancel.Content = Tools.Inst.GetStringDB(Tools.table.language, "cancel");
            // This width of 103 is replaced by the stored width set a few lines below.
            buttonCancel.Width = 103;
            buttonCancel.Click += buttonCancel_Click;
            // Uses the application-wide RoundedButton style; the cast throws if that resource
            // exists but is not a Style.
            buttonCancel.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonCancel.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonCancel.Width = Tools.Inst.GetDoubleDB("add_contact_popup_button_width");
            buttonCancel.Foreground = System.Windows.Media.Brushes.White;
            buttonCancel.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonCancel.Background = ColorEdit.Red;
            buttonCancel.Cursor = Cursors.Hand;
            buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            // These two handlers swap the background between red and semi-transparent red while
            // the pointer hovers.
            buttonCancel.MouseEnter += ButtonCancel_MouseEnter;
            buttonCancel.MouseLeave += ButtonCancel_MouseLeave;
            stackPanelButton.Children.Add(buttonCancel);

            grid_user_info.Children.Add(stackPanelButton);
            Grid.SetRow(stackPanelButton, 4);

            // The form goes into the inherited GridData, and GridContent is made transparent so
            // the form's own backgrounds show.
            this.GridData.Children.Add(this.grid_form);
            GridContent.Background = Brushes.Transparent;

            // The inherited backdrop is stretched over four columns and three rows of its parent
            // grid.
            Grid.SetColumnSpan(this.GridBackground, 4);
            Grid.SetRowSpan(this.GridBackground, 3);

            // Runs last so that zoom-scaled sizes replace the unscaled values set above.
            this.Resize();
        }

        /// <summary>
        /// event Mouse leaves the Button.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event argument.</param>
        private void ButtonCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal red that SetControls gives the button.
            this.buttonCancel.Background = ColorEdit.Red;
        }

        /// <summary>
        /// event Mouse enter the Button.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event argument.</param>
        private void ButtonCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover colour; ButtonCancel_MouseLeave switches back to red.
            this.buttonCancel.Background = ColorEdit.RedTransparent;
        }
        #endregion

        /// <summary>
        /// Constructor InformationPopUp
        /// </summary>
        public InformationPopUp()
        {
            // The order matters: SetControls uses every field that InitializeControls creates.
            this.InitializeControls();
            this.SetControls();
        }

        /// <summary>
        /// Applique la taille relative à la résolution d'écran
        /// </summary>
        public void Resize()
        {
            // Height is fixed at 400 before scaling, for example 600 at a zoom of 1.5, while the
            // width comes from a stored value.
            this.GridContent.Height = 400 * Tools.Inst.GetZoom();
            this.GridContent.Width = Tools.Inst.GetDoubleDB("popup_generic_grid_content_width") * Tools.Inst.GetZoom();
            // Makes the error block visible; Show sets it back to Hidden with an empty text each
            // time the popup opens.
            this.textBlockError.Visibility = Visibility.Visible;
            this.textBlockError.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size") * Tools.Inst.GetZoom();
            this.textBlockAddContact.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * Tools.Inst.GetZoom();
        }

        /// <summary>
        /// event Button cancel add Contact.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event argument.</param>
        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hide is inherited; it undoes what Show sets up.
            this.Hide();
        }

        /// <summary>
        /// Set TextBlock error
        /// </summary>
        /// <param name="p_msg">msg to other</param>
        /// <param name="p_visible">visibilty the textblock</param>
        private void SetErrorMessage(string p_msg, bool p_visible)
        {
            this.textBlockError.Text = p_msg;
            // Hidden rather than Collapsed keeps the row height, so the layout stays the same
            // whether the message shows or not.
            this.textBlockError.Visibility = (p_visible == true ? Visibility.Visible : Visibility.Hidden);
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
        public void Show()
        {
            // Clears any earlier message before the popup appears.
            SetErrorMessage(string.Empty, false);

            // The backdrop is only shown when the popup is not already open, so calling Show again
            // leaves it as it is.
            if (!this.IsShow)
            {
                this.GridBackground.Visibility = Visibility.Visible;
            }

            this.IsShow = true;
        }
    }
}
