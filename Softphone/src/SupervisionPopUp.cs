/*
 * Shows a popup that asks the user to confirm transferring the current SIP call to a supervised
 * line, then performs that transfer. The constructor builds every control and lays them out. Show
 * stores the supervision entry and derives the target line id from it. When that id is not blank,
 * Initialize fills the title and writes a "from → to" message. Confirming calls RcSSTransfer on a
 * worker thread with the stored line id: the popup hides on success and shows the exception text
 * in its error row on failure.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Softphone.Sources.Calls;
using Softphone.Sources.UI.Elements;
using static Softphone.Sources.Calls.ManagePanel;
using softphone.Sources.Supervision;

namespace softphone
{

  /// <summary>
  /// Popup that PopUpGeneric hosts through GridContent and GridBackground. The button and line_id
  /// fields carry state from Show to Initialize and to the confirm handler.
  /// </summary>
  public class SupervisionPopUp : PopUpGeneric
    {
        private Grid grid_form;
        private Grid grid_user_info;
        private Grid grid_line_0;
        private Grid grid_line_1;
        private Grid grid_line_2;

        private Border rectangle_title;
        private TextBlock textblock_title;
        private TextBlock textblock_message;
        private TextBlock textblock_error;
        private StackPanel stackpanel_button;
        private Button buttonTransfert;
        private Button buttonCancel;
        readonly jalnorel.WindowMessage Message = new(log4net.LogManager.GetLogger(typeof(SupervisionPopUp)));
        /// <summary>
        /// Supervision entry passed to the last Show call. Initialize reads its GetParams() to find
        /// the matching administered line.
        /// </summary>
        jalnorel.WebServices.SupervisionData button;
        /// <summary>
        /// Destination line for the transfer, taken from ParkEntry.GetLineId in Show. Blank means
        /// Initialize is skipped.
        /// </summary>
        string line_id;

        /// <summary>
        /// InitializeControls must run first, because SetControls dereferences every field it
        /// creates.
        /// </summary>
        public SupervisionPopUp() : base()
        {
            InitializeControls();
            SetControls();
        }

        public void InitializeControls()
        {
            grid_form = new();

            grid_user_info = new();

            grid_line_0 = new();
            grid_line_1 = new();
            grid_line_2 = new();

            textblock_message = new();



            // The top corners have a radius of 10 and the bottom corners are square, so the border
            // rounds the top of the 50 px title row it sits in.
            rectangle_title = new BorderRadius().GetCustomBorder(Brushes.White, Brushes.White, new CornerRadius(10, 10, 0, 0), 1);
            textblock_title = new();
            textblock_message = new();
            textblock_error = new();
            stackpanel_button = new();
            buttonTransfert = new();
            buttonCancel = new();
        }

        /// <summary>
        /// grid_form has a 50 px title row and a star row for the body. The body, grid_user_info,
        /// stacks four Auto rows that each size to their content: message (0), grid_line_1 (1),
        /// error text (2) and buttons (3).
        /// </summary>
        public void SetControls()
        {

            grid_form.Background = UIElementEdit.ColorEdit.Beige;
            grid_form.RowDefinitions.Add(new RowDefinition());
            grid_form.RowDefinitions.Last().Height = new GridLength(50, GridUnitType.Pixel);
            grid_form.RowDefinitions.Add(new RowDefinition());
            grid_form.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            // A ShadowDepth of 0 centres the shadow under the form, so it shows as an even glow on
            // all sides rather than an offset drop.
            grid_form.Effect = new DropShadowEffect
            {
                Color = new Color { A = 222, R = 222, G = 222, B = 222 },
                Direction = 320,
                ShadowDepth = 0,
                Opacity = 1,
            };

            Grid.SetRow(rectangle_title, 0);
            grid_form.Children.Add(rectangle_title);

            textblock_title.Foreground = UIElementEdit.ColorEdit.Primary;
            textblock_title.VerticalAlignment = VerticalAlignment.Center;
            textblock_title.Margin = new Thickness(30, 0, 0, 0);
            Grid.SetRow(textblock_title, 0);
            grid_form.Children.Add(textblock_title);

            grid_user_info.ShowGridLines = Tools.Inst.showGridLines;
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(0.5, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(0.5, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(0.7, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

            grid_user_info.Background = UIElementEdit.ColorEdit.Beige;
            grid_user_info.Margin = new Thickness(20, 0, 10, 0);
            Grid.SetRow(grid_user_info, 1);
            grid_form.Children.Add(grid_user_info);

            // The Auto column fits the message text, and the star column takes the remaining
            // width.
            grid_line_0.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_0.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);
            grid_line_0.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_0.ColumnDefinitions.Last().Width = new GridLength(13, GridUnitType.Star);

            textblock_message.Text = ("");
            textblock_message.Margin = new Thickness(10, 10, 0, 10);
            textblock_message.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");

            grid_line_0.Children.Add(textblock_message);
            Grid.SetColumn(textblock_message, 0);
            Grid.SetRow(grid_line_0, 0);
            grid_user_info.Children.Add(grid_line_0);


            grid_line_1.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(grid_line_1, 1);
            grid_user_info.Children.Add(grid_line_1);


            grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_2.Background = UIElementEdit.ColorEdit.Red;
            grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            textblock_error.Foreground = UIElementEdit.ColorEdit.Red;
            textblock_error.FontSize = Tools.Inst.GetDoubleDB(Tools.table.style, "add_contact_popup_textbox_font_size");
            textblock_error.Margin = new Thickness(10, 5, 10, 10);
            textblock_error.HorizontalAlignment = HorizontalAlignment.Center;
            // Hidden, not Collapsed, keeps the error row's height reserved, so showing an error
            // later does not shift the buttons.
            textblock_error.Visibility = Visibility.Hidden;
            textblock_error.TextWrapping = TextWrapping.Wrap;


            Grid.SetRow(textblock_error, 2);
            grid_user_info.Children.Add(textblock_error);

            stackpanel_button.HorizontalAlignment = HorizontalAlignment.Right;
            stackpanel_button.Orientation = Orientation.Horizontal;
            stackpanel_button.Background = UIElementEdit.ColorEdit.Anthracite;
            stackpanel_button.Margin = new Thickness(10, 20, 10, 0);
            stackpanel_button.Background = UIElementEdit.ColorEdit.Beige;

            buttonCancel.Content = Tools.Inst.GetStringDB(Tools.table.language, "cancel");
            buttonCancel.Width = 103;
            buttonCancel.Click += ButtonCancel_Click;
            buttonCancel.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonCancel.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonCancel.Width = Tools.Inst.GetDoubleDB("add_contact_popup_button_width");
            buttonCancel.Foreground = Brushes.White;
            buttonCancel.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonCancel.Background = UIElementEdit.ColorEdit.Red;
            buttonCancel.Cursor = System.Windows.Input.Cursors.Hand;
            buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            buttonCancel.MouseEnter += ButtonCancel_MouseEnter;
            buttonCancel.MouseLeave += ButtonCancel_MouseLeave;
            stackpanel_button.Children.Add(buttonCancel);

            buttonTransfert.Content = Tools.Inst.GetStringDB(Tools.table.language, "confirm");
            buttonTransfert.Foreground = Brushes.White;
            buttonTransfert.Background = UIElementEdit.ColorEdit.Primary;
            buttonTransfert.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonTransfert.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonTransfert.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonTransfert.Width = 110;
            buttonTransfert.Click += ButtonTransfert_Click;
            buttonTransfert.Margin = new Thickness(10, 0, 10, 0);
            buttonTransfert.Padding = new Thickness(20, 0, 20, 0);
            buttonTransfert.MouseEnter += ButtonOK_MouseEnter;
            buttonTransfert.MouseLeave += ButtonOK_MouseLeave;
            buttonTransfert.Cursor = System.Windows.Input.Cursors.Hand;
            stackpanel_button.Children.Add(buttonTransfert);

            grid_user_info.Children.Add(stackpanel_button);
            Grid.SetRow(stackpanel_button, 3);


            // The assembled form goes into the base class's content grid. The background grid is
            // spanned over 4 columns and 3 rows so it covers the whole base layout.
            GridContent.Children.Add(grid_form);
            GridContent.Background = Brushes.White;

            Grid.SetColumnSpan(GridBackground, 4);
            Grid.SetRowSpan(GridBackground, 3);
            Resize();
        }

        /// <summary>
        /// Hover handlers swap each button between its solid colour and its transparent variant,
        /// and restore the solid colour when the pointer leaves.
        /// </summary>
        private void ButtonCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            buttonCancel.Background = UIElementEdit.ColorEdit.Red;
        }

        private void ButtonCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            buttonCancel.Background = UIElementEdit.ColorEdit.RedTransparent;
        }

        private void ButtonOK_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            buttonTransfert.Background = UIElementEdit.ColorEdit.Primary;
        }

        private void ButtonOK_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            buttonTransfert.Background = UIElementEdit.ColorEdit.PrimaryTransparent;
        }

        /// <summary>
        /// Scales the popup and its fonts by the current zoom; for example, zoom 1.5 gives a 300 ×
        /// 900 content area. The error block is made Visible here, but its text is empty until
        /// SetErrorMessage fills it, and Show hides it again.
        /// </summary>
        public void Resize()
        {
            GridContent.Height = 200 * Tools.Inst.GetZoom();
            GridContent.Width = 600 * Tools.Inst.GetZoom();

            textblock_error.Visibility = Visibility.Visible;

            textblock_error.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size") * Tools.Inst.GetZoom();

            textblock_title.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * Tools.Inst.GetZoom();
        }

        /// <summary>
        /// Closes without transferring. Nothing is reset until the next Show.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the row's space, matching its initial setup.
        /// </summary>
        private void SetErrorMessage(string p_msg, bool p_visible)
        {
            textblock_error.Text = p_msg;
            if (p_visible)
                textblock_error.Visibility = Visibility.Visible;
            else
                textblock_error.Visibility = Visibility.Hidden;
        }

        #region When transfer button is clicked

        /// <summary>
        /// The transfer runs on the thread pool so the UI stays responsive. The await resumes on
        /// the UI thread, where Hide and SetErrorMessage can touch the controls. Any exception
        /// thrown inside the lambda surfaces at the await and reaches the catches below.
        /// </summary>
        private async void ButtonTransfert_Click(object sender, EventArgs e)
        {
           
            try
            {

                // Clears any error left from a previous attempt before retrying.
                SetErrorMessage("", false);
                await System.Threading.Tasks.Task.Run(() => {

                    // Arguments are the user's own line id from the MQTT client, the id of the
                    // call currently active in ManagePanel.Amsip, and the destination line stored
                    // by Show.
                    Tools.Inst.WindowsApi.RcSSTransfer(Tools.Inst.WindowsApi.Mqtt.LineId,ManagePanel.Amsip.CurrentSipCall.CallId ,line_id);


                });

                // Reached only when the transfer call returned without throwing. On failure the
                // popup stays open showing the error.
                Hide();
            }
            catch (jalnorel.WindowMessage e1)
            {

                // Failures raised as WindowMessage are logged and shown with their message. This
                // catch must stay ahead of the general one, which would otherwise absorb them.
                Message.Error("(SupervisionPopUp::ButtonTransfert_Click) JMCMS exception occurend when adding contact : ", e1);

                SetErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : " + e1.Message, true);
            }
            catch (Exception e2)
            {
                // Any other exception, such as a missing current call, is shown to the user and
                // logged.
                SetErrorMessage("Echec lors de l'ajout du contact : " + e2.Message, true);

                Message.Error("(SupervisionPopUp::ButtonTransfert_Click) failed to add contact : ", e2);
            }
        }

        #endregion

        private delegate void RefreshContact();

        public void Clear()
        {
        }

        /// <summary>
        /// Resets the error, records the entry and derives line_id before anything reads them. The
        /// title is cleared so it stays empty when no line id is found.
        /// </summary>
        public void Show(jalnorel.WebServices.SupervisionData _button)
        {
            SetErrorMessage("", false);

            button = _button;

            line_id = ParkEntry.GetLineId(_button);
           

            this.textblock_title.Text = "";

            try
            {

                // Initialize runs only for a non-blank line id. Its exceptions are logged here, so
                // the popup still opens.
                if (!string.IsNullOrWhiteSpace(line_id))
                {
                    Initialize();
                }

            }
            catch (Exception e)
            {
                Message.Error("(SupervisionPopUp:Show)", e);
            }


            // The background overlay is turned on only when the popup goes from hidden to shown;
            // IsShow then records the open state.
            if (IsShow == false)
            {
                GridBackground.Visibility = Visibility.Visible;
            }
            IsShow = true;
        }

        /// <summary>
        /// Does nothing beyond setting the title when no SIP call is active. Otherwise it finds the
        /// administered line whose line_id_select ends with the entry's params minus their first
        /// two characters. For example, params "0I1234" leave "1234", which matches a line id
        /// "551234". Params shorter than two characters make Substring throw, and Show catches
        /// that.
        /// </summary>
        public void Initialize()
        {
            this.textblock_title.Text = Tools.Inst.GetStringDB(Tools.table.language, "supervision_management");


            var call = ManagePanel.Amsip.CurrentSipCall;
            if(call != null)
            {
                var lines = Tools.Inst.WindowsApi.GetAdministratedLinesUserInfo().ToList();
                var name = "";
                var el = lines.FirstOrDefault(e => e.line_id_select != null && e.line_id_select.ToString().EndsWith(button.GetParams().Substring("0I".Length)));
                // An unmatched entry leaves an empty message rather than a partial one.
                if (el == null)
                {
                    textblock_message.Text = "";
                    return;
                }
                // The name is used only when first and last name together contain something
                // besides spaces.
                if (!string.IsNullOrWhiteSpace((el.firstname + " " + el.lastname).Trim()))
                {
                    name += " " + (el.firstname + " " + el.lastname).Trim();
                }
                // Builds "Transfert de <caller> vers <target>". The target is "Name (number)" when
                // a name exists, otherwise just the number. The number is the first s164 entry, or
                // the first e164 entry when s164 yields null. For example, name "Ann Lee" with an
                // empty s164 and e164 {"0102"} gives "Ann Lee (0102)".
                textblock_message.Text = "Transfert de " +
                    Tools.Inst.FormatNumberToNational(call.RemoteCallerName) + " vers " +
                   (name.Trim() == "" ? (el.s164.FirstOrDefault() ?? el.e164.FirstOrDefault()) : name.Trim() + " (" + (el.s164.FirstOrDefault() ?? el.e164.FirstOrDefault()) + ")");
            }
            

        }



    }
}
