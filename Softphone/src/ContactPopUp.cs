/*
 * Provides one WPF popup form, built entirely in code on top of PopUpGeneric, that adds, edits,
 * deletes or only displays a personal directory contact. The constructor creates the controls and
 * lays them out. One of three Show overloads then fills the fields for creating, editing or
 * read-only viewing, and TypePopup decides whether Save adds or updates. Every text field uses its
 * localized label as placeholder text: focus handlers swap it out and back, and the save path
 * treats a field still holding its label as empty. Saving checks the text, sends the contact
 * through the web services, reloads the shared contact list and refreshes the directory panel.
 * Deleting asks for confirmation first.
 */
using log4net;
using jalnorel;
using jalnorel.WebServices;
using softphone.Entity;
using Softphone.Sources.UI.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using softphone.UIElementEdit;

namespace softphone
{

    /// <summary>
    /// One instance serves every mode. The state carried between calls is contactUser (set only by
    /// the edit Show), typePopup (set from outside) and the field texts, which each Show overload
    /// overwrites.
    /// </summary>
    public class ContactPopUp:PopUpGeneric
    {
        /// <summary>
        /// Called with no arguments right after a successful server-side delete and before the
        /// popup hides. The delete handler calls it without a null test, so it has to be assigned
        /// before Delete can be used.
        /// </summary>
        public RefreshContact? refreshFunction;
        public delegate void RefreshContact(); 

        /// <summary>
        /// Logging wrapper for the popup. Every log line here goes through Error, including the
        /// delete success message.
        /// </summary>
        private readonly WindowMessage Message = new WindowMessage(LogManager.GetLogger(typeof(ContactPopUp)));

        #region form
        /// <summary>
        /// Root of the popup content: a two-row grid with the title strip in row 0 and gridUserInfo
        /// in row 1.
        /// </summary>
        private Grid gridForm;
        /// <summary>
        /// Nine Auto rows. Rows 0 to 5 hold the field lines, row 6 gets no child, row 7 holds the
        /// error text and row 8 the buttons.
        /// </summary>
        private Grid gridUserInfo;
        private StackPanel stackPanelForm;
        /// <summary>
        /// grid_line_1 to grid_line_6 each hold one horizontal line of fields and are placed in
        /// rows 0 to 5 of gridUserInfo.
        /// </summary>
        private Grid grid_line_1;
        private Grid grid_line_2;
        private Grid grid_line_3;
        private Grid grid_line_4;
        private Grid grid_line_5;
        private Grid grid_line_6;
        #endregion
        #region top
        /// <summary>
        /// Rounded white strip behind the title. It shares row 0 with textBlockAddContact and is
        /// added first, so the text draws over it.
        /// </summary>
        private Border rectangleTitle;
        /// <summary>
        /// Title text. Each Show overload replaces it with its own localized title.
        /// </summary>
        private TextBlock textBlockAddContact;
        #endregion
        #region sharedContact
        private TextBlock textBlockShareContact;
        #endregion 
        #region login
        private CheckBox checkBoxShareContact;
        /// <summary>
        /// Each TextBoxLabelEdit gives access to an inner TextBox through TextBox() and to a
        /// Border() element. The Border is what goes into the layout grids, and the TextBox is what
        /// holds text and focus handlers.
        /// </summary>
        private TextBoxLabelEdit textBoxFirstname;
        private TextBoxLabelEdit textBoxLastname;
        private TextBoxLabelEdit textBoxMobile;
        private TextBoxLabelEdit textBoxLongNumber;
        private TextBoxLabelEdit textBoxCompany;
        private TextBoxLabelEdit textBoxMail;
        private TextBoxLabelEdit textBoxOtherNumber;
        private TextBoxLabelEdit textBoxWebsite;
        private TextBoxLabelEdit textBoxOtherInfo;       
        private TextBoxLabelEdit textBoxCity;
        private TextBoxLabelEdit textBoxPostalCode;
        private TextBoxLabelEdit textBoxFaxNumber;
        private TextBoxLabelEdit textBoxAdress;
        /// <summary>
        /// Red message line in row 7. Its text changes through SetErrorMessage, plus the empty
        /// reset at the start of UpdateContactAsync.
        /// </summary>
        private TextBlock textBlockError;
        /// <summary>
        /// Items are three fixed strings set in SetControls. The selected index is converted to a
        /// civility code on save and back again by GetCivilityPosition.
        /// </summary>
        private ComboBoxEdit comboBoxCivility;
        private StackPanel stackPanelButton;
        private Button buttonOK;
        private Button buttonDelete;
        private Button buttonCancel;
        #endregion

        #region ContactUser
        /// <summary>
        /// Contact being edited. The edit Show sets it, and the create and read-only Show overloads
        /// set it to null. Delete reads its id and names, and an update starts from a copy of it.
        /// </summary>
        private jalnorel.WebServices.DataContactUser contactUser;
        #endregion

        #region ContactDirectory
        /// <summary>
        /// Panel whose RefreshListPerso runs after a successful save or delete, so it must be
        /// assigned before either button is clicked.
        /// </summary>
        private DirectoryPanel directory;
        public DirectoryPanel Directory
        {
            get { return directory; }
            set { directory = value; }
        }
        #endregion


        /// <summary>
        /// Save mode read by UpdateContactAsync: 0 adds a new contact and 2 updates the edited one.
        /// No Show overload sets it, so the mode is chosen from outside before Save is pressed.
        /// </summary>
        private int typePopup;
        public int TypePopup
        {
            get { return typePopup; }
            set { typePopup = value;}
        }
        /// <summary>
        /// Create the controls.
        /// </summary>
        public void InitializeControls()
        {
            #region Form

            // This method only creates objects. Sizes, texts, handlers and parents come from
            // SetControls, which dereferences every control created here.
            gridForm = new Grid();
                gridUserInfo = new Grid();

                stackPanelForm = new StackPanel();
                    grid_line_1 = new Grid();
                    grid_line_2 = new Grid();
                    grid_line_3 = new Grid();
                    grid_line_4 = new Grid();
                    grid_line_5 = new Grid();
                    grid_line_6 = new Grid();
                        
            #endregion

            #region Top
            //Rectangle of the top
            rectangleTitle = new BorderRadius().GetCustomBorder(Brushes.White,Brushes.White, new CornerRadius(10,10,0,0), 1);
            #endregion
            #region Title Header
            // Title, share label and checkbox start empty here. Their text and style are set later
            // in SetControls.
            textBlockAddContact = new TextBlock();
            #endregion
            #region sharedContact
            textBlockShareContact = new TextBlock();
            #endregion
            #region Login
            checkBoxShareContact= new CheckBox();
            comboBoxCivility = new ComboBoxEdit();
            // The label given to each field uses the same language key that SetControls, the focus
            // handlers and UpdateContactAsync compare against as the placeholder text.
            textBoxFirstname = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname"));
            textBoxLastname = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language,"add_contact_lastname"));

            textBoxLongNumber = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number"));
            textBoxMobile = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile"));
            textBoxFaxNumber = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number"));
            textBoxOtherNumber = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number"));

            textBoxMail = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail"));
            textBoxCompany = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language,"add_contact_company"));

            textBoxWebsite = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website"));
            textBoxOtherInfo = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information"));

            textBoxAdress = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress"));
            textBoxPostalCode = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code"));
            textBoxCity = new TextBoxLabelEdit(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city"));
            textBlockError = new TextBlock();
            stackPanelButton = new StackPanel();
            buttonOK = new Button();
            buttonDelete = new Button();
            buttonCancel = new Button();
            #endregion
        }


        /// <summary>
        /// Constructor to initialize the controls.
        /// </summary>
        public ContactPopUp()
        {
            // Order matters here. SetControls configures and parents the controls that
            // InitializeControls creates, and it finishes by calling Resize.
            InitializeControls();
            SetControls();
        }

        /// <summary>
        /// Scales the popup by the zoom factor. The height is 550 × zoom, and the width is the
        /// stored base width plus 150 × zoom. At zoom 1.2 that gives a height of 660 and a width
        /// 180 above the base.
        /// </summary>
        public  void Resize()
        {

            GridContent.Height = 550 * Tools.Inst.GetZoom();
            GridContent.Width = Tools.Inst.GetDoubleDB("popup_generic_grid_content_width") + 150 * Tools.Inst.GetZoom();

            // This makes the error line visible. After construction it shows whatever text it
            // holds, which is empty at first. From then on, SetErrorMessage decides its
            // visibility.
            textBlockError.Visibility = Visibility.Visible;
            textBlockError.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size") * Tools.Inst.GetZoom();

            // The title font size is the stored size times the zoom, so a stored 20 at zoom 1.5
            // gives 30.
            textBlockAddContact.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * Tools.Inst.GetZoom();
        }


        /// <summary>
        /// Configure the controls.
        /// </summary>
        public void SetControls()
        {

            #region Form

                // Row 0 gets 0.13 star and row 1 gets 1 star, so the title strip takes about 11.5
                // percent (0.13 / 1.13) of the height and the form takes the rest.
                gridForm.Background = ColorEdit.Beige;
                gridForm.RowDefinitions.Add(new RowDefinition());
                gridForm.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Star);

                gridForm.RowDefinitions.Add(new RowDefinition());
                gridForm.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);


            #endregion

            #region Top
                // The rectangle is added before the title text, so the text renders on top within
                // the same cell.
                Grid.SetRow(rectangleTitle, 0);
                gridForm.Children.Add(rectangleTitle);
            #endregion
            #region Title Header
                textBlockAddContact.Text = Tools.Inst.GetStringDB(Tools.table.language, "title_add_contact");
                textBlockAddContact.Foreground = ColorEdit.Primary;
                textBlockAddContact.VerticalAlignment = VerticalAlignment.Center;
                textBlockAddContact.FontWeight = FontWeights.Medium;
                textBlockAddContact.Margin = new Thickness(30, 0, 0, 0);  
                Grid.SetRow(textBlockAddContact, 0);
                gridForm.Children.Add(textBlockAddContact);
            #endregion
            #region Login

                // Nine Auto rows, indexed 0 to 8, are added in order. Children below pick their
                // row with Grid.SetRow, and no child is placed in row 6.
                gridUserInfo.RowDefinitions.Add(new RowDefinition());
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

                gridUserInfo.RowDefinitions.Add(new RowDefinition()); //name
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

                gridUserInfo.RowDefinitions.Add(new RowDefinition());
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

                gridUserInfo.RowDefinitions.Add(new RowDefinition());
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

                gridUserInfo.RowDefinitions.Add(new RowDefinition());
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

                gridUserInfo.RowDefinitions.Add(new RowDefinition());
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

                gridUserInfo.RowDefinitions.Add(new RowDefinition());
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

                gridUserInfo.RowDefinitions.Add(new RowDefinition());
                // An Auto row sizes to its content, so the 0.13 here does not set the height of
                // the error row.
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Auto);

                gridUserInfo.RowDefinitions.Add(new RowDefinition());
                gridUserInfo.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);


            /*Form*/
                gridUserInfo.Background = ColorEdit.Beige;
                gridUserInfo.Margin = new Thickness(20, 0, 10, 0);
                // gridUserInfo fills the star-sized body row of gridForm, below the title.
                Grid.SetRow(gridUserInfo, 1);
                gridForm.Children.Add(gridUserInfo);

            #endregion

            #region Form
                stackPanelForm.Background = ColorEdit.Beige;
                stackPanelForm.Height = 200;
                stackPanelForm.VerticalAlignment = VerticalAlignment.Top;
                Grid.SetRow(stackPanelForm, 0);
            


            grid_line_1.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_1.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);

            grid_line_1.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_1.ColumnDefinitions.Last().Width = new GridLength(13, GridUnitType.Auto);
            grid_line_1.Margin = new Thickness(0, 0, 0, 5);



            textBlockShareContact.Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_share_contact");
            textBlockShareContact.Margin = new Thickness(10, 10, 0, 0);
            textBlockShareContact.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            grid_line_1.Children.Add(textBlockShareContact);

            Grid.SetColumn(textBlockShareContact, 0);
            checkBoxShareContact.Margin = new Thickness(20, 15, 0, 0);
            // The checkbox, combo and buttons take their Style from application resources by key,
            // cast to Style.
            checkBoxShareContact.Style = (Style)Application.Current.Resources["RoundCheckBoxStyle"];
            checkBoxShareContact.Height = 20;



            grid_line_1.Children.Add(checkBoxShareContact);
            Grid.SetColumn(checkBoxShareContact, 1);


            Grid.SetRow(grid_line_1, 0);
            gridUserInfo.Children.Add(grid_line_1);

            grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);

            grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);


            // The index order must match GetCivilityPosition and the mapping in
            // UpdateContactAsync. Index 0 saves an empty civility, 1 saves "mrs" and 2 saves "mr".
            List<string> civility = new List<string>()
            { "Civilité","Madame","Monsieur"};
            comboBoxCivility.ItemsSource = civility;
            comboBoxCivility.Style = (Style)Application.Current.Resources["ComboBoxStyleWhite"];
            // Starts on index 0, which saves as no civility.
            comboBoxCivility.SelectedIndex = 0;
            comboBoxCivility.Height = 40;
            comboBoxCivility.FontSize = 15;
            comboBoxCivility.Margin = new Thickness(10, 0, 5, 5);
            comboBoxCivility.Padding = new Thickness(5, 0, 0, 0);
            grid_line_2.Children.Add(comboBoxCivility);
            Grid.SetColumn(comboBoxCivility, 0);


            // The box starts out holding its own label as placeholder, in Anthracite. The GotFocus
            // and LostFocus handlers swap that label with typed text.
            textBoxFirstname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language,"add_contact_firstname");
            textBoxFirstname.TextBox().GotFocus += Text_box_firstname_GotFocus;
            textBoxFirstname.TextBox().LostFocus += Text_box_firstname_LostFocus;
            textBoxFirstname.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxFirstname.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            
            textBoxFirstname.TextBox().Margin = new Thickness(0, 0, 0, 0);
                        
            grid_line_2.Children.Add(textBoxFirstname.Border());
            Grid.SetColumn(textBoxFirstname.Border(), 1);
            

            textBoxLastname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname");
            textBoxLastname.TextBox().GotFocus += Text_box_lastname_GotFocus;
            textBoxLastname.TextBox().LostFocus += Text_box_lastname_LostFocus;
            textBoxLastname.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxLastname.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            
            textBoxLastname.TextBox().Margin = new Thickness(0, 0, 0, 0);

            grid_line_2.Children.Add(textBoxLastname.Border());
            Grid.SetColumn(textBoxLastname.Border(), 2);

            Grid.SetRow(grid_line_2, 1);
            gridUserInfo.Children.Add(grid_line_2);
          

            grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);


            textBoxLongNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number");
            textBoxLongNumber.TextBox().GotFocus += Text_box_longnumber_GotFocus;
            textBoxLongNumber.TextBox().LostFocus += Text_box_longnumber_LostFocus;
            textBoxLongNumber.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxLongNumber.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            // Each of the four number boxes is capped at 20 characters. The cap limits typing
            // only; text assigned in code is not cut.
            textBoxLongNumber.TextBox().MaxLength = 20;
            textBoxLongNumber.TextBox().Margin = new Thickness(10,0,5,0);

            grid_line_3.Children.Add(textBoxLongNumber.Border());

            Grid.SetColumn(textBoxLongNumber.Border(), 0);

            textBoxMobile.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile");
            textBoxMobile.TextBox().GotFocus += Text_box_mobile_number_GotFocus;
            textBoxMobile.TextBox().LostFocus += Text_box_mobile_number_LostFocus;
            textBoxMobile.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxMobile.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            textBoxMobile.TextBox().MaxLength = 20;
            textBoxMobile.TextBox().Margin = new Thickness(0, 0, 0, 0);

            grid_line_3.Children.Add(textBoxMobile.Border());
            Grid.SetColumn(textBoxMobile.Border(), 1);


            textBoxFaxNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number");
            textBoxFaxNumber.TextBox().GotFocus += Text_box_fax_number_GotFocus;
            textBoxFaxNumber.TextBox().LostFocus += Text_box_fax_number_LostFocus;
            textBoxFaxNumber.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxFaxNumber.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            textBoxFaxNumber.TextBox().MaxLength = 20;
            textBoxFaxNumber.TextBox().Margin = new Thickness(0, 0, 0, 0);

            grid_line_3.Children.Add(textBoxFaxNumber.Border());
            Grid.SetColumn(textBoxFaxNumber.Border(), 2);

            textBoxOtherNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number");
            textBoxOtherNumber.TextBox().GotFocus += Text_box_other_number_GotFocus;
            textBoxOtherNumber.TextBox().LostFocus += Text_box_other_number_LostFocus;
            textBoxOtherNumber.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxOtherNumber.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            textBoxOtherNumber.TextBox().MaxLength = 20;
            textBoxOtherNumber.TextBox().Margin = new Thickness(0,0,0,0);

            grid_line_3.Children.Add(textBoxOtherNumber.Border());
            Grid.SetColumn(textBoxOtherNumber.Border(), 3);

            Grid.SetRow(grid_line_3, 2);
            gridUserInfo.Children.Add(grid_line_3);

            grid_line_4.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_4.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            grid_line_4.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_4.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            textBoxMail.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail");
            textBoxMail.TextBox().GotFocus += Text_box_mail_GotFocus;
            textBoxMail.TextBox().LostFocus += Text_box_mail_LostFocus;
            textBoxMail.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxMail.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            textBoxMail.TextBox().MaxLength = 140;

            textBoxMail.TextBox().Margin = new Thickness(10, 0, 5, 0);

            grid_line_4.Children.Add(textBoxMail.Border());
            Grid.SetColumn(textBoxMail.Border(), 0);


            textBoxCompany.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_company");
            textBoxCompany.TextBox().GotFocus += Text_box_company_GotFocus;
            textBoxCompany.TextBox().LostFocus += Text_box_company_LostFocus;
            textBoxCompany.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxCompany.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            textBoxCompany.TextBox().MaxLength = 140;
            textBoxCompany.TextBox().Margin = new Thickness(0, 0, 0, 0);

            grid_line_4.Children.Add(textBoxCompany.Border());
            Grid.SetColumn(textBoxCompany.Border(), 1);

            Grid.SetRow(grid_line_4, 3);
            gridUserInfo.Children.Add(grid_line_4);


            grid_line_5.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_5.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            grid_line_5.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_5.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            textBoxWebsite.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website");
            textBoxWebsite.TextBox().GotFocus += Text_box_website_GotFocus;
            textBoxWebsite.TextBox().LostFocus += Text_box_website_LostFocus;
            textBoxWebsite.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxWebsite.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");

            textBoxWebsite.TextBox().Margin = new Thickness(10, 0, 5, 0);
            textBoxWebsite.TextBox().MaxLength = 220;


            grid_line_5.Children.Add(textBoxWebsite.Border());
            Grid.SetColumn(textBoxWebsite.Border(), 0);

            textBoxOtherInfo.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information");
            textBoxOtherInfo.TextBox().GotFocus += Text_box_other_information_GotFocus;
            textBoxOtherInfo.TextBox().LostFocus += Text_box_other_information_LostFocus;
            textBoxOtherInfo.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxOtherInfo.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            textBoxOtherInfo.TextBox().MaxLength = 220;
            textBoxOtherInfo.TextBox().Margin = new Thickness(0, 0, 0, 0);

            grid_line_5.Children.Add(textBoxOtherInfo.Border());
            Grid.SetColumn(textBoxOtherInfo.Border(), 1);

            Grid.SetRow(grid_line_5, 4);
            gridUserInfo.Children.Add(grid_line_5);


            grid_line_6.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_6.ColumnDefinitions.Last().Width = new GridLength(1.44, GridUnitType.Star);

            grid_line_6.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_6.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            grid_line_6.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_6.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            textBoxAdress.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress");
            textBoxAdress.TextBox().GotFocus += Text_box_adress_GotFocus;
            textBoxAdress.TextBox().LostFocus += Text_box_adress_LostFocus;
            textBoxAdress.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxAdress.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");

            textBoxAdress.TextBox().Margin = new Thickness(10, 0, 5, 0);

            grid_line_6.Children.Add(textBoxAdress.Border());
            Grid.SetColumn(textBoxAdress.Border(), 0);

            textBoxPostalCode.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code");
            textBoxPostalCode.TextBox().GotFocus += Text_box_postalcode_GotFocus;
            textBoxPostalCode.TextBox().LostFocus += Text_box_postalcode_LostFocus;
            textBoxPostalCode.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxPostalCode.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            // Postal code is capped at 15 characters. Unlike the address beside it, it is checked
            // for forbidden characters on save.
            textBoxPostalCode.TextBox().MaxLength = 15;

            textBoxPostalCode.TextBox().Margin = new Thickness(0,0,0,0);

            grid_line_6.Children.Add(textBoxPostalCode.Border());
            Grid.SetColumn(textBoxPostalCode.Border(), 1);


            textBoxCity.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city");
            textBoxCity.TextBox().GotFocus += Text_box_city_GotFocus;
            textBoxCity.TextBox().LostFocus += Text_box_city_LostFocus;
            textBoxCity.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxCity.TextBox().Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form");
            
            textBoxCity.TextBox().Margin = new Thickness(0, 0, 0, 0);

            grid_line_6.Children.Add(textBoxCity.Border());
            Grid.SetColumn(textBoxCity.Border(), 2);

            Grid.SetRow(grid_line_6, 5);
            gridUserInfo.Children.Add(grid_line_6);

            // Hidden and empty here. Resize, called at the end of this method, makes it Visible
            // again.
            textBlockError.Foreground = ColorEdit.Red; 
            textBlockError.FontSize = Tools.Inst.GetDoubleDB(Tools.table.style, "add_contact_popup_textbox_font_size");
            textBlockError.Margin = new Thickness(10, 5, 10, 10);
            textBlockError.HorizontalAlignment = HorizontalAlignment.Center;
            textBlockError.Visibility = Visibility.Hidden;
            textBlockError.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(textBlockError, 7);
            gridUserInfo.Children.Add(textBlockError);
            
            

            // Buttons sit left to right in the order they are added: Cancel, Delete, Save. The
            // panel is right-aligned in row 8.
            stackPanelButton.HorizontalAlignment = HorizontalAlignment.Right;
            stackPanelButton.Orientation = Orientation.Horizontal;
            stackPanelButton.Background = ColorEdit.Anthracite;
            stackPanelButton.Margin = new Thickness(10, 10, 10, 10);
            // This Beige assignment replaces the Anthracite background set three lines above.
            stackPanelButton.Background = ColorEdit.Beige;

            buttonCancel.Content = Tools.Inst.GetStringDB(Tools.table.language, "cancel");
            // The width read from the database a few lines below replaces this 103.
            buttonCancel.Width = 103;
            buttonCancel.Click += buttonCancel_Click;
            buttonCancel.Cursor = System.Windows.Input.Cursors.Hand;

            buttonCancel.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonCancel.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonCancel.Width = Tools.Inst.GetDoubleDB("add_contact_popup_button_width");
            buttonCancel.Foreground = Brushes.White;
            buttonCancel.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonCancel.Background = ColorEdit.Red;
            buttonCancel.FontWeight = FontWeights.Medium;


            buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            // The hover handlers switch each button to its transparent colour while the pointer is
            // over it and back to the solid colour when it leaves.
            buttonCancel.MouseEnter += ButtonCancel_MouseEnter;
            buttonCancel.MouseLeave += ButtonCancel_MouseLeave;
            stackPanelButton.Children.Add(buttonCancel);

               

            buttonDelete.Content = Tools.Inst.GetStringDB(Tools.table.language, "delete");
            // Delete and Save keep fixed widths of 110 and 120, while Cancel takes its width from
            // the database.
            buttonDelete.Width = 110;
            buttonDelete.Foreground = Brushes.White;
            buttonDelete.Background = ColorEdit.Orange;
            buttonDelete.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonDelete.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonDelete.Margin = new Thickness(0, 0, 10, 0);
            buttonDelete.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonDelete.Click += ButtonDelete_Click;
            buttonDelete.Cursor = System.Windows.Input.Cursors.Hand;
            buttonDelete.FontWeight = FontWeights.Medium;
            buttonDelete.MouseEnter += ButtonDelete_MouseEnter;
            buttonDelete.MouseLeave += ButtonDelete_MouseLeave;
            stackPanelButton.Children.Add(buttonDelete);

            buttonOK.Content = Tools.Inst.GetStringDB(Tools.table.language, "title_save");
            buttonOK.Foreground = Brushes.White;
            buttonOK.Background = ColorEdit.Primary;
            buttonOK.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonOK.Width = 120;
            buttonOK.FontWeight = FontWeights.Medium;
            buttonOK.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonOK.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            // Save goes through ButtonOK_ClickAsync, which checks the two names before it awaits
            // UpdateContactAsync.
            buttonOK.Click += ButtonOK_ClickAsync;
            buttonOK.Cursor = System.Windows.Input.Cursors.Hand;
            buttonOK.MouseEnter += ButtonOK_MouseEnter;
            buttonOK.MouseLeave += ButtonOK_MouseLeave;
            stackPanelButton.Children.Add(buttonOK);


            
            // The panel is added before its row is set. Order does not matter here, because
            // Grid.Row is an attached property read when layout runs.
            gridUserInfo.Children.Add(stackPanelButton);


            Grid.SetRow(stackPanelButton, 8);
            #endregion 
            
            // The finished form becomes the popup's data content over a transparent background.
            // GridData and GridBackground are not declared in this class.
            GridData.Children.Add(gridForm);
            GridData.Background = new SolidColorBrush(Colors.Transparent);
            // Stretches the popup backdrop across 4 columns and 3 rows of its parent grid.
            Grid.SetColumnSpan(GridBackground, 4);
            Grid.SetRowSpan(GridBackground, 3);
            // Applies the zoom-dependent sizes last, once every control exists.
            Resize();
        }

        /// <summary>
        /// Restores the solid red when the pointer leaves Cancel. The enter handler below sets the
        /// transparent red.
        /// </summary>
        private void ButtonCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.buttonCancel.Background = ColorEdit.Red;
        }

        private void ButtonCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.buttonCancel.Background = ColorEdit.RedTransparent;
        }

        /// <summary>
        /// Save returns to the primary colour on leave and uses its transparent variant on enter.
        /// </summary>
        private void ButtonOK_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.buttonOK.Background = ColorEdit.Primary;
        }

        private void ButtonOK_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.buttonOK.Background = ColorEdit.PrimaryTransparent;
        }

        /// <summary>
        /// Delete follows the same pattern with orange and its transparent variant.
        /// </summary>
        private void ButtonDelete_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.buttonDelete.Background = ColorEdit.Orange;
        }

        private void ButtonDelete_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.buttonDelete.Background = ColorEdit.OrangeTransparent;
        }


        /// <summary>
        /// Placeholder swap on focus. The box is cleared and switched to black text only when it
        /// still shows exactly the localized label, so typed input is never erased.
        /// </summary>
        private void Text_box_firstname_GotFocus(object sender, RoutedEventArgs e)
        {
            
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// On leaving the box, empty or whitespace-only text is replaced by the label in
        /// Anthracite. Three spaces, for example, become the label again, while any typed value
        /// stays as it is.
        /// </summary>
        private void Text_box_firstname_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }



        /// <summary>
        /// Same placeholder pair as the first-name handlers, keyed on the last-name label.
        /// </summary>
        private void Text_box_lastname_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// A blank last name gets its label back. ButtonOK_ClickAsync then treats it as missing and
        /// refuses to save.
        /// </summary>
        private void Text_box_lastname_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }



        /// <summary>
        /// Long-number placeholder pair. Typed numbers keep the 20-character cap set in
        /// SetControls.
        /// </summary>
        private void Text_box_longnumber_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_longnumber_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Mobile placeholder pair. A number prefilled by Show(string) is not the label, so
        /// focusing the box keeps it.
        /// </summary>
        private void Text_box_mobile_number_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_mobile_number_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Fax placeholder pair, keyed on the fax label.
        /// </summary>
        private void Text_box_fax_number_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_fax_number_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Placeholder pair for the other-number box.
        /// </summary>
        private void Text_box_other_number_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_other_number_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Mail placeholder pair. If someone types exactly the label text, the save path treats the
        /// field as empty and skips the format check.
        /// </summary>
        private void Text_box_mail_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_mail_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Company placeholder pair.
        /// </summary>
        private void Text_box_company_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_company"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_company_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_company");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }
        /// <summary>
        /// Website placeholder pair. The website text is saved without character checks.
        /// </summary>
        private void Text_box_website_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_website_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Placeholder pair for the free-notes box.
        /// </summary>
        private void Text_box_other_information_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_other_information_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Address placeholder pair. On save, the address is passed to SetAddress.
        /// </summary>
        private void Text_box_adress_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_adress_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Postal-code placeholder pair.
        /// </summary>
        private void Text_box_postalcode_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        private void Text_box_postalcode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// City placeholder pair, which completes the set. Each field has its own GotFocus and
        /// LostFocus handler keyed on its own label.
        /// </summary>
        private void Text_box_city_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city"))
            {
                ((TextBox)sender).Foreground = ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// Like every LostFocus handler here, this tests IsNullOrWhiteSpace, so leading or trailing
        /// spaces around real text are kept as typed.
        /// </summary>
        private void Text_box_city_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city");
                ((TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }


        /// <summary>
        /// Discards input. Every field gets its placeholder back in Anthracite, sharing is
        /// unchecked, the popup hides and civility returns to index 0. Nothing is sent to the
        /// server, and the error line keeps its text and visibility.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            checkBoxShareContact.IsChecked = false;

            textBoxFirstname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname");
            textBoxFirstname.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxLastname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname");
            textBoxLastname.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxMobile.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile");
            textBoxMobile.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxLongNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number");
            textBoxLongNumber.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxCompany.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_company");
            textBoxCompany.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxMail.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail");
            textBoxMail.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxOtherNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number");
            textBoxOtherNumber.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxWebsite.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website");
            textBoxWebsite.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxOtherInfo.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information");
            textBoxOtherInfo.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxPostalCode.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code");
            textBoxPostalCode.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxCity.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city");
            textBoxCity.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxFaxNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number");
            textBoxFaxNumber.TextBox().Foreground = ColorEdit.Anthracite;
            textBoxAdress.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress");
            textBoxAdress.TextBox().Foreground = ColorEdit.Anthracite;
            Hide();
            comboBoxCivility.SelectedIndex = 0;
        }

        /// <summary>
        /// Display an error on the form.
        /// </summary>
        /// <param name="p_msg">Message to display.</param>
        /// <param name="p_visible">True to show it, False to hide it.</param>
        private void SetErrorMessage(string p_msg, bool p_visible)
        {
            // The text is replaced even when hiding, so SetErrorMessage("", false) both empties
            // and hides the line.
            this.textBlockError.Text = p_msg;
            // Hidden, not Collapsed, keeps the error row's height whether or not a message is
            // showing.
            this.textBlockError.Visibility = p_visible ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// After a yes in the confirmation box, the contact is deleted through the web service, its
        /// "perso" bookmark is removed, refreshFunction runs, the popup hides and the directory
        /// list reloads. A failure inside that sequence stops at the step that threw, then is
        /// logged and shown. The outer catches only see errors from before it, such as in the
        /// confirmation dialog.
        /// </summary>
        private void ButtonDelete_Click(object sender, EventArgs e)
        {
            try
            {
                SetErrorMessage("", false);
                // Only MessageBoxResult.Yes goes on. Any other answer leaves the popup open and
                // the contact unchanged.
                if(Tools.Inst.GetPopupMessage.Show("Confirmation", "Êtes-vous certain de vouloir effacer ce contact ", true) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // contactUser is read here, so this path relies on the edit Show having
                        // stored a contact. Both other Show overloads hide this button and set
                        // contactUser to null.
                        Tools.Inst.WindowsApi.WebServices.DeleteContactUser(contactUser.contactId);
                        // The bookmark is removed using the contact's own id and the "perso" kind.
                        Tools.Inst.DeleteBookmarkApi(contactUser.contactId, "perso");
                        // refreshFunction runs before Hide and before the directory refresh.
                        refreshFunction();   
                        Message.Error("(ContactSheetPerso::ButtonDelete) contact_id [" + contactUser.contactId + "] firsntame [" + contactUser.firstname + "] lastname [" + contactUser.lastname + "] deleted successfully");
                        Hide();
                        directory.RefreshListPerso();
                    }
                    catch(Exception ex)
                    {
                        Message.Error("(ContactSheetPerso::ButtonDelete) Exception occured when deleting  [" + contactUser.contactId + "] : ", ex);
                        // This inner catch takes every exception from the delete sequence, so the
                        // outer handlers below never see those errors.
                        SetErrorMessage("Echec lors de la suppression du contact : " + ex.Message, true);

                    }

                }
                
                
            }
            catch (WindowMessage msg)
            {
                // WindowMessage is caught here as an exception type, which means it derives from
                // Exception as well as serving as the logger wrapper.
                Message.Error("(ContactPopUp::ButtonDelete) JMCMS exception occurend when adding contact : ", msg);
                SetErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : " + msg.Message, true);
            }
            catch (System.ArgumentException ex)
            {
                // An ArgumentException at this level is only logged. The error line keeps its
                // current text.
                Message.Error("(ContactPopUp::ButtonDelete) failed to add contact : ", ex);
            }
            catch (Exception ex)
            {
                SetErrorMessage("Echec lors de l'ajout du contact : " + ex.Message, true);
                Message.Error("(ContactPopUp::ButtonDelete) failed to add contact : ", ex);
            }
        }



        /// <summary>
        /// Add a new contact to the server with form input.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async  void ButtonOK_ClickAsync(object sender, EventArgs e)
        {
            // Checks the two required names first, then awaits UpdateContactAsync. Only a true
            // result hides the popup and reloads the directory list.
            try
            {
                SetErrorMessage("", false);

                // A name counts as missing when it is blank, whitespace-only or still equal to its
                // placeholder label. The first missing one stops the click with its message,
                // checking first name before last name.
                if (string.IsNullOrWhiteSpace(textBoxFirstname.TextBox().Text) || textBoxFirstname.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname")))
                {
                    SetErrorMessage("Le champ \"Prénom\" est vide veuillez le remplir", true);
                    return;
                }
                if (string.IsNullOrWhiteSpace(textBoxLastname.TextBox().Text) || textBoxLastname.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname")))
                {
                    SetErrorMessage("Le champ \"Nom\" est vide, veuillez le remplir", true);
                    return;
                }
                 
             

                // UpdateContactAsync catches its own exceptions, shows them and returns false. A
                // failed field check or server call therefore keeps the popup open with the
                // message visible, instead of reaching the catches below.
                if (await UpdateContactAsync())
                {
                    this.Hide();
                    directory.RefreshListPerso();      
                }
            }
            catch (WindowMessage msg)
            {
                Message.Error("(ContactPopUp::ButtonOK) JMCMS exception occurend when adding contact : ", msg);
                SetErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : " + msg.Message, true);
            }
            catch (System.ArgumentException ex)
            {
                // An ArgumentException arriving here is only logged, and the error line is left as
                // it was.
                Message.Error("(ContactPopUp::ButtonOK) failed to add contact : ", ex);
            }
            catch (Exception ex)
            {
                SetErrorMessage("Echec lors de l'ajout du contact : " + ex.Message, true);
                Message.Error("(ContactPopUp::ButtonOK) failed to add contact : ", ex);
            }        
        }

        /// <summary>
        /// Returns the value unchanged when it contains none of the 15 listed characters. Otherwise
        /// it throws an ArgumentException whose message names the field and the value.
        /// </summary>
        public string CheckValidTextBoxText(string p_champ, string p_value)
        {
            // For example, "06 12 34 56 78" passes, while "A & B" or "x@y" throws. Spaces, dots,
            // hyphens, slashes and plus signs are allowed.
            if (p_value.IndexOfAny(new char[] { '(', ')', '<', '>', '@', ',', ';', ':', '"', '[', ']', '|', 'ç', '%', '&' }) == -1)
            {
                return p_value;
            }  
            else
            {
                throw new System.ArgumentException("Le champ [" + p_champ + "] avec la valeur [" + p_value + "] ");

            } 
        }


        /// <summary>
        /// Reads the mail box directly rather than a parameter. A mismatch is logged and thrown as
        /// an ArgumentException, and a match returns the text exactly as typed.
        /// </summary>
        public string CheckValidEmail()
        {
            if(!Regex.IsMatch(textBoxMail.TextBox().Text,@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z"
            , RegexOptions.IgnoreCase))
            {
                Message.Error("(AddContactPopup::CheckValidEmail) p_value [" +textBoxMail.TextBox().Text + "] is not a valid email");
                throw new System.ArgumentException("L'email n'a pas le bon fomat");
            }
            return textBoxMail.TextBox().Text;
            
        }


        /// <summary>
        /// Check all text fields and add contact with valid data to server.
        /// </summary>
        private async Task<bool> UpdateContactAsync()
        {
            // A fresh object is used in add mode. In update mode it is replaced by a copy of
            // contactUser.
            DataContactUser user = new DataContactUser();

            
            try
            {

                // typePopup 0 sends an empty contactId for a new contact.
                if(typePopup == 0)
                {
                   user.contactId = ""; //add contact
                }
                else if(typePopup == 2 && contactUser != null) //update contact
                {
                    // A Newtonsoft.Json serialize and deserialize round trip yields a separate
                    // DataContactUser. The assignments below change the copy, so contactUser keeps
                    // its loaded values if the save fails. Fields the form never sets, such as
                    // contactId, come from the copy. With typePopup 2 but no contactUser, the
                    // blank object above is kept.
                    user = Newtonsoft.Json.JsonConvert.DeserializeObject<DataContactUser>(Newtonsoft.Json.JsonConvert.SerializeObject(contactUser));
                }
               


                // The fields are checked in a fixed order, and the first invalid one throws. That
                // aborts the save before any request is sent, and the catch at the end shows the
                // message.
                textBlockError.Text = "";
                // Every field follows one rule: text equal to its placeholder label is saved as an
                // empty string, and anything else is checked and saved as typed.
                if (!textBoxFirstname.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname")))
                {
                    user.firstname = CheckValidTextBoxText("Prénom", textBoxFirstname.TextBox().Text);
                }
                else
                {
                    user.firstname = "";
                }

                if (!textBoxLastname.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname")))
                {
                    user.lastname= CheckValidTextBoxText("Nom", textBoxLastname.TextBox().Text);  
                }
                else
                {
                    user.lastname = "";
                }

                if (!textBoxMail.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail")))
                {
                    // The mail format is checked only when something other than the placeholder is
                    // present, so an empty mail is accepted.
                    user.mail = CheckValidEmail();
                }
                else
                {
                    user.mail = "";
                }

                if (!textBoxMobile.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile")))
                {
                    user.mobile = CheckValidTextBoxText("N° Mobile", textBoxMobile.TextBox().Text);
                }
                else
                {
                    user.mobile = "";
                }

                if (!textBoxLongNumber.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number")))
                {
                    user.telephone = CheckValidTextBoxText("N° Long", textBoxLongNumber.TextBox().Text);
                }
                else
                {
                    user.telephone = "";
                }

                // The sharing flag comes straight from the checkbox, with no placeholder rule.
                user.shared = checkBoxShareContact.IsChecked.Value;
                

                if (!textBoxCompany.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_company")))
                {
                    user.company = CheckValidTextBoxText("Entreprise", textBoxCompany.TextBox().Text);
                }
                else
                {
                    user.company = "";
                }

                if (!textBoxWebsite.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website")))
                {
                    // Website and notes are saved as typed, without the forbidden-character check.
                    user.url = textBoxWebsite.TextBox().Text;
                }
                else
                {
                    user.url = "";
                }

                if (!textBoxOtherInfo.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information")))
                {
                    user.description = textBoxOtherInfo.TextBox().Text;
                }
                else
                {
                    user.description = "";
                }
                // relationship has no field on the form and is always sent empty.
                user.relationship = "";
                if (!textBoxFaxNumber.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number")))
                {
                    user.fax = CheckValidTextBoxText("N°Fax", textBoxFaxNumber.TextBox().Text);
                }
                else
                {
                    user.fax = "";
                }
                if (!textBoxOtherNumber.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number")))
                {
                    user.telephoneOther = CheckValidTextBoxText("Autre N°", textBoxOtherNumber.TextBox().Text);
                }
                else
                {
                    user.telephoneOther = "";
                }


                // Index 0, or any unexpected index, stores an empty civility. Indexes 1 and 2 map
                // to "mrs" and "mr", the inverse of GetCivilityPosition.
                if(this.comboBoxCivility.SelectedIndex == 0)
                {
                    user.civility = "";
                }
                else if(this.comboBoxCivility.SelectedIndex == 1 )
                {
                    user.civility = "mrs";
                }
                else if(this.comboBoxCivility.SelectedIndex == 2)
                {
                    user.civility = "mr";
                }
                else
                {
                    user.civility = "";
                }

                if (!textBoxAdress.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress")))
                {
                    // The address is set through SetAddress rather than a field assignment, and it
                    // skips the character check.
                    user.SetAddress(textBoxAdress.TextBox().Text);
                }
                else
                {
                    user.SetAddress("");
                }

                if (!textBoxPostalCode.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code")))
                {
                    user.postalcode = CheckValidTextBoxText("Code Postal", textBoxPostalCode.TextBox().Text);
                }
                else
                {
                    user.postalcode = "";
                }

                if (!textBoxCity.TextBox().Text.Equals(Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city")))
                {
                    user.city = CheckValidTextBoxText("Ville", textBoxCity.TextBox().Text);
                }
                else
                {
                    user.city = "";
                }



                // Only modes 0 and 2 call the server. With any other typePopup no request is made,
                // yet the form is still cleared and true is returned.
                if (this.typePopup == 0) //insert new contact
                {

                    // After the add, the whole contact list is fetched again and stored in
                    // DirectoryPanel's shared DataContactUserList, replacing what was loaded
                    // before.
                    await Tools.Inst.WindowsApi.WebServices.AddContactUser(user);
                    DirectoryPanel.DataContactUserList = Tools.Inst.WindowsApi.WebServices.GetContactUser().data; //load data
                }
                else if(this.typePopup == 2) //update contact
                {

                    await Tools.Inst.WindowsApi.WebServices.UpdateContactUser(user);
                    // A bookmark is built from the saved names and numbers, and its id is sent to
                    // DeleteBookmarkApi with the "perso" kind before the list is reloaded.
                    softphone.Entity.bookmark bk = new bookmark(user.firstname, user.lastname, user.mobile, user.telephone);
                    Tools.Inst.DeleteBookmarkApi(bk.id.ToString(), "perso");
                    DirectoryPanel.DataContactUserList = Tools.Inst.WindowsApi.WebServices.GetContactUser().data; //load data
                    
                }
                    
                
                // The boxes are emptied only after the request succeeds, so a failed save leaves
                // the typed values in place for correction.
                Clear();
                return true;
            }
            catch(Exception ex)
            {
                // Every failure, whether from a field check or the server, ends here. The message
                // is shown and logged, and false is returned, so ButtonOK_ClickAsync keeps the
                // popup open.
                SetErrorMessage(ex.Message.ToString(), true);
                Message.Error("(ContactPopUp::UpdateContactAsync)", ex);
                return false;
            }
        }
        /// <summary>
        /// Resets the boxes to empty strings rather than placeholder labels, unchecks sharing and
        /// selects civility index 0. The labels come back when a Show overload or the cancel
        /// handler runs, or when a box loses focus while blank.
        /// </summary>
        public void Clear()
        {
            checkBoxShareContact.IsChecked = false;
            textBoxFirstname.TextBox().Text = string.Empty;
            textBoxLastname.TextBox().Text = string.Empty;
            textBoxMobile.TextBox().Text = string.Empty;
            textBoxLongNumber.TextBox().Text = string.Empty;
            textBoxCompany.TextBox().Text = string.Empty;
            textBoxMail.TextBox().Text = string.Empty;
            textBoxOtherNumber.TextBox().Text = string.Empty;
            textBoxWebsite.TextBox().Text = string.Empty;
            textBoxOtherInfo.TextBox().Text = string.Empty;
            textBoxPostalCode.TextBox().Text = string.Empty;
            textBoxFaxNumber.TextBox().Text = string.Empty;
            textBoxAdress.TextBox().Text = string.Empty;
            textBoxCity.TextBox().Text = string.Empty;
            comboBoxCivility.SelectedIndex = 0;
        }
        /// <summary>
        /// Maps a stored civility code to a combo index. "mrs" gives 1 and "mr" gives 2. Null or
        /// anything else gives 0, including "MR", because the match is case-sensitive.
        /// </summary>
        public int GetCivilityPosition(string civility)
        {
            // The null test makes the 0 result explicit. A switch on a null string would also
            // reach default.
            if (civility == null)
                return 0;

            switch (civility)
            {
                case "mrs":
                    return 1;
                case "mr":
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Show the window with a user for edition.
        /// </summary>
        /// <param name="p_user">User.</param>
        public void Show(jalnorel.WebServices.DataContactUser user)
        {
            // Edit mode. Stores the contact for delete and update, shows Save and Delete, enables
            // every control, and fills each field from the contact or, when blank, from its
            // placeholder in Anthracite. It neither sets typePopup nor clears the error line, so
            // TypePopup must be 2 for Save to update this contact.
            this.textBlockAddContact.Text = Tools.Inst.GetStringDB(Tools.table.language, "edit_contact_title");

            this.contactUser = user;
            this.buttonOK.Visibility = Visibility.Visible;
            
            this.buttonDelete.Visibility = Visibility.Visible;


            //Civility
            comboBoxCivility.IsEnabled = true;
            // Missing or unknown civility codes select index 0.
            comboBoxCivility.SelectedIndex = GetCivilityPosition(user.civility); 
                                   
            //Firstname
            textBoxFirstname.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.firstname))
            {
                textBoxFirstname.TextBox().Text = user.firstname;
                textBoxFirstname.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxFirstname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname");
                textBoxFirstname.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Lastname
            textBoxLastname.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.lastname))
            {
                textBoxLastname.TextBox().Text = user.lastname;
                textBoxLastname.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxLastname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname");
                textBoxLastname.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Mobile
            textBoxMobile.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.mobile))
            {
                // Phone numbers are shown through FormatNumberToNationalFormat. What the box holds
                // is therefore the formatted text, and that text is what a later save sends.
                textBoxMobile.TextBox().Text = Tools.Inst.FormatNumberToNationalFormat(user.mobile);
                textBoxMobile.TextBox().Foreground = Brushes.Black;           
            }
            else
            {
                textBoxMobile.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile");
                textBoxMobile.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //long number

            textBoxLongNumber.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.telephone))
            {
                textBoxLongNumber.TextBox().Text = Tools.Inst.FormatNumberToNationalFormat(user.telephone);
                textBoxLongNumber.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxLongNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number");
                textBoxLongNumber.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Company
            textBoxCompany.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.company))
            {
                textBoxCompany.TextBox().Text = user.company;
                textBoxCompany.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxCompany.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_company");
                textBoxCompany.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Mail
            textBoxMail.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.mail))
            {
                textBoxMail.TextBox().Text = user.mail;
                textBoxMail.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxMail.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail");
                textBoxMail.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Other number
            textBoxOtherNumber.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.telephoneOther))
            {

                textBoxOtherNumber.TextBox().Text = Tools.Inst.FormatNumberToNationalFormat(user.telephoneOther);
                textBoxOtherNumber.TextBox().Foreground = Brushes.Black;
            }
            else
            {

                textBoxOtherNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number");
                textBoxOtherNumber.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Website
            textBoxWebsite.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.url))
            {
                textBoxWebsite.TextBox().Text = user.url;
                textBoxWebsite.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxWebsite.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website");
                textBoxWebsite.TextBox().Foreground = ColorEdit.Anthracite;
            }

             //Other informations
            textBoxOtherInfo.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.description))
            {  
                textBoxOtherInfo.TextBox().Text = user.description;
                textBoxOtherInfo.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxOtherInfo.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information");
                textBoxOtherInfo.TextBox().Foreground = ColorEdit.Anthracite;
            }

           //Postalcode
            textBoxPostalCode.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.postalcode))
            {
                textBoxPostalCode.TextBox().Text = user.postalcode;
                textBoxPostalCode.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxPostalCode.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code");
                textBoxPostalCode.TextBox().Foreground = ColorEdit.Anthracite;
            }
            //Fax number
            textBoxFaxNumber.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.fax))
            {
                // Fax is shown with FormatNumberToNational, the helper the read-only view uses for
                // all of its numbers.
                textBoxFaxNumber.TextBox().Text = Tools.Inst.FormatNumberToNational(user.fax);
                textBoxFaxNumber.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxFaxNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number");
                textBoxFaxNumber.TextBox().Foreground = ColorEdit.Anthracite;
            }
            //Adress
            textBoxAdress.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.address))
            {
                textBoxAdress.TextBox().Text = user.address;
                textBoxAdress.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxAdress.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress");
                textBoxAdress.TextBox().Foreground = ColorEdit.Anthracite;
            }
            //City
            textBoxCity.TextBox().IsEnabled = true;
            if (!string.IsNullOrWhiteSpace(user.city))
            {
                textBoxCity.TextBox().Text = user.city;
                textBoxCity.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxCity.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city");
                textBoxCity.TextBox().Foreground = ColorEdit.Anthracite;
            }
            checkBoxShareContact.IsEnabled = true;
            checkBoxShareContact.IsChecked = user.shared;
                // GridBackground is made visible only when IsShow is false. IsShow is set to true
                // either way, because that line sits outside the if.
                if(!IsShow)
                GridBackground.Visibility = Visibility.Visible;
                IsShow = true;
        }

        /// <summary>
        /// Show the window with a company for edition.
        /// </summary>
        /// <param name="p_user">company.</param>
        public void Show(jalnorel.WebServices.DataContactCompany user)
        {
            // Read-only view of a company entry. Save and Delete are hidden, contactUser is
            // cleared and every control is disabled, while the fields are filled the same way as
            // in the edit view. An exception while filling is logged and not rethrown, which
            // leaves the fields filled up to that point.
            try
            {

            this.textBlockAddContact.Text = Tools.Inst.GetStringDB(Tools.table.language, "information_contact_title");
            
            this.contactUser = null;
            this.buttonOK.Visibility = Visibility.Hidden;
            
            this.buttonDelete.Visibility = Visibility.Hidden;


            comboBoxCivility.IsEnabled = false;
            // The company record carries its own civility code, mapped by the same
            // GetCivilityPosition rules.
            comboBoxCivility.SelectedIndex = GetCivilityPosition(user.civility);


            //Firstname
            textBoxFirstname.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.firstname))
            {
                textBoxFirstname.TextBox().Text = user.firstname;
                textBoxFirstname.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxFirstname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname");
                textBoxFirstname.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Lastname
            textBoxLastname.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.lastname))
            {
                textBoxLastname.TextBox().Text = user.lastname;
                textBoxLastname.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxLastname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname");
                textBoxLastname.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Mobile
            textBoxMobile.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.mobile))
            {
                textBoxMobile.TextBox().Text = Tools.Inst.FormatNumberToNational(user.mobile);
                textBoxMobile.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxMobile.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile");
                textBoxMobile.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //long number

            textBoxLongNumber.TextBox().IsEnabled = false;
            // The long-number box falls back to the e164 value when telephone is blank, and to the
            // placeholder when both are blank.
            if (!string.IsNullOrWhiteSpace(user.telephone))
            {
                textBoxLongNumber.TextBox().Text = Tools.Inst.FormatNumberToNational(user.telephone);
                textBoxLongNumber.TextBox().Foreground = Brushes.Black;
            }
            else if (!string.IsNullOrWhiteSpace(user.e164))
            {
                textBoxLongNumber.TextBox().Text = Tools.Inst.FormatNumberToNational(user.e164);
                textBoxLongNumber.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxLongNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number");
                textBoxLongNumber.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Company
            textBoxCompany.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.company))
            {
                textBoxCompany.TextBox().Text = user.company;
                textBoxCompany.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxCompany.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_company");
                textBoxCompany.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Mail
            textBoxMail.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.mail))
            {
                textBoxMail.TextBox().Text = user.mail;
                textBoxMail.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxMail.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail");
                textBoxMail.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Other number
            textBoxOtherNumber.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.telephoneOther))
            {

                textBoxOtherNumber.TextBox().Text = Tools.Inst.FormatNumberToNational(user.telephoneOther);
                textBoxOtherNumber.TextBox().Foreground = Brushes.Black;
            }
            else
            {

                textBoxOtherNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number");
                textBoxOtherNumber.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Website
            textBoxWebsite.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.url))
            {
                textBoxWebsite.TextBox().Text = user.url;
                textBoxWebsite.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxWebsite.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website");
                textBoxWebsite.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Other informations
            textBoxOtherInfo.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.description))
            {
                textBoxOtherInfo.TextBox().Text = user.description;
                textBoxOtherInfo.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxOtherInfo.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information");
                textBoxOtherInfo.TextBox().Foreground = ColorEdit.Anthracite;
            }

            //Postalcode
            textBoxPostalCode.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.postalcode))
            {
                textBoxPostalCode.TextBox().Text = user.postalcode;
                textBoxPostalCode.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxPostalCode.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code");
                textBoxPostalCode.TextBox().Foreground = ColorEdit.Anthracite;
            }
            //Fax number
            textBoxFaxNumber.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.fax))
            {
                textBoxFaxNumber.TextBox().Text = Tools.Inst.FormatNumberToNational(user.fax);
                textBoxFaxNumber.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxFaxNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number");
                textBoxFaxNumber.TextBox().Foreground = ColorEdit.Anthracite;
            }
            //Adress
            textBoxAdress.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.address))
            {
                textBoxAdress.TextBox().Text = user.address;
                textBoxAdress.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxAdress.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress");
                textBoxAdress.TextBox().Foreground = ColorEdit.Anthracite;
            }
            //City
            textBoxCity.TextBox().IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(user.city))
            {
                textBoxCity.TextBox().Text = user.city;
                textBoxCity.TextBox().Foreground = Brushes.Black;
            }
            else
            {
                textBoxCity.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city");
                textBoxCity.TextBox().Foreground = ColorEdit.Anthracite;
            }

            // The disabled checkbox still shows the company's shared flag.
            checkBoxShareContact.IsEnabled = false;
            checkBoxShareContact.IsChecked = user.shared;        
            if (!IsShow)
                GridBackground.Visibility = Visibility.Visible;
                IsShow = true;
            } catch (Exception ex)
            {
                Message.Error("(ContactPopup:Show)", ex);
            }
}


    /// <summary>
    /// Show the window to create a contact, p_number can be null.
    /// </summary>
    /// <param name="p_number">Number to prefill, as mobile or long number.</param>        
    public void Show(string p_number = null)
        {
            // Create mode. Hides the error and Delete, clears contactUser, enables every control
            // and resets every field to its placeholder. Civility keeps whatever index it had, and
            // typePopup is not set here.
            SetErrorMessage("", false);


            this.textBlockAddContact.Text = Tools.Inst.GetStringDB(Tools.table.language, "contact_creation_title");
            this.buttonOK.Visibility = Visibility.Visible;
            
            this.buttonDelete.Visibility = Visibility.Hidden;
            this.contactUser = null;
            comboBoxCivility.IsEnabled = true;

            //Firstname
            textBoxFirstname.TextBox().IsEnabled = true;

            this.textBoxFirstname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_firstname");
            this.textBoxFirstname.TextBox().Foreground = ColorEdit.Anthracite;

            //Lastname
            textBoxLastname.TextBox().IsEnabled = true;
            this.textBoxLastname.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_lastname");
            this.textBoxLastname.TextBox().Foreground = ColorEdit.Anthracite;

            //Mobile
            textBoxMobile.TextBox().IsEnabled = true;
            this.textBoxMobile.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mobile");
            this.textBoxMobile.TextBox().Foreground = ColorEdit.Anthracite;

            //Long number
            textBoxLongNumber.TextBox().IsEnabled = true;
            this.textBoxLongNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_long_number");
            this.textBoxLongNumber.TextBox().Foreground = ColorEdit.Anthracite;

            //Company
            textBoxCompany.TextBox().IsEnabled = true;
            this.textBoxCompany.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_company");
            this.textBoxCompany.TextBox().Foreground = ColorEdit.Anthracite;

            //Mail
            textBoxMail.TextBox().IsEnabled = true;
            this.textBoxMail.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_mail");
            this.textBoxMail.TextBox().Foreground = ColorEdit.Anthracite;

            //Other number
            textBoxOtherNumber.TextBox().IsEnabled = true;
            this.textBoxOtherNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_number");
            this.textBoxOtherNumber.TextBox().Foreground = ColorEdit.Anthracite;

            //Website
            textBoxWebsite.TextBox().IsEnabled = true;
            this.textBoxWebsite.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_website");
            this.textBoxWebsite.TextBox().Foreground = ColorEdit.Anthracite;

            //Other
            textBoxOtherInfo.TextBox().IsEnabled = true;
            this.textBoxOtherInfo.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_other_information");
            this.textBoxOtherInfo.TextBox().Foreground = ColorEdit.Anthracite;

            //Postalcode
            textBoxPostalCode.TextBox().IsEnabled = true;
            this.textBoxPostalCode.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_postal_code");
            this.textBoxPostalCode.TextBox().Foreground = ColorEdit.Anthracite;

            //Telephone Fax
            textBoxFaxNumber.TextBox().IsEnabled = true;
            this.textBoxFaxNumber.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_fax_number");
            this.textBoxFaxNumber.TextBox().Foreground = ColorEdit.Anthracite;
            //Adress
            textBoxAdress.TextBox().IsEnabled = true;
            this.textBoxAdress.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_adress");
            this.textBoxAdress.TextBox().Foreground = ColorEdit.Anthracite;
            //City
            textBoxCity.TextBox().IsEnabled = true;
            this.textBoxCity.TextBox().Text = Tools.Inst.GetStringDB(Tools.table.language, "add_contact_city");
            this.textBoxCity.TextBox().Foreground = ColorEdit.Anthracite;

            checkBoxShareContact.IsEnabled = true;

            // A given number prefills a single box. Text starting with "06" or "07" goes to mobile
            // and anything else to the long number, so "0712345678" becomes the mobile and
            // "0412345678" the long number. The number needs at least two characters, since
            // Substring(0, 2) throws on shorter text.
            if (!string.IsNullOrWhiteSpace(p_number))
            {
                string chaine = p_number.Substring(0, 2);

                if (chaine.Equals("06") || chaine.Equals("07"))
                {
                    this.textBoxMobile.TextBox().Text = p_number;
                    this.textBoxMobile.TextBox().Foreground = Brushes.Black;
                }
                else
                {
                    this.textBoxLongNumber.TextBox().Text = p_number;
                    this.textBoxLongNumber.TextBox().Foreground = Brushes.Black;
                } 
            }
            // Same first-show logic as the other overloads: the backdrop is shown only when IsShow
            // was false, and IsShow is then set to true.
            if(!IsShow)
            GridBackground.Visibility = Visibility.Visible;
            IsShow = true;
        }
    }

}
