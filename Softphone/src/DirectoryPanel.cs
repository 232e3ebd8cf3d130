using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using jalnorel;
using jalnorel.WebServices;
using Softphone.Sources.Calls;
using Softphone.Sources.UI.Elements;
using softphone.UIElementEdit;

namespace softphone
{
    /// <summary>
    /// L'annuaire : les contacts de l'entreprise et les contacts personnels, à appeler, mettre en favori, voir ou modifier.
    /// </summary>
    public class DirectoryPanel
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(DirectoryPanel)));
        private readonly bool _showButtons;
        private readonly ContactPopUp _contactPopUp;
        private readonly ListVirtual _list = new ListVirtual();
        private readonly ButtonEdit _buttonAdd = new ButtonEdit("title_add_contact", ColorEdit.Primary);

        /// <param name="showButtons">Chaque contact a ses boutons (appeler, favori, fiche).</param>
        public DirectoryPanel(bool showButtons, ContactPopUp contactPopUp)
        {
            _showButtons = showButtons;
            _contactPopUp = contactPopUp;

            RefreshCompany.DoWork += (sender, e) => e.Result = Tools.Inst.WindowsApi.WebServices.GetContactCompany().data;
            RefreshCompany.RunWorkerCompleted += (sender, e) => OnRefreshed(e, () => DataContactCompanyList = (List<DataContactCompany>)e.Result);
            RefreshUser.DoWork += (sender, e) => e.Result = Tools.Inst.WindowsApi.WebServices.GetContactUser().data;
            RefreshUser.RunWorkerCompleted += (sender, e) => OnRefreshed(e, () => DataContactUserList = (List<DataContactUser>)e.Result);

            _buttonAdd.HorizontalAlignment = HorizontalAlignment.Right;
            _buttonAdd.Margin = new Thickness(0, 0, 20, 10);
            _buttonAdd.Visibility = showButtons ? Visibility.Visible : Visibility.Collapsed;
            _buttonAdd.Click += (sender, e) =>
            {
                _contactPopUp.TypePopup = 0;
                _contactPopUp.Show();
            };

            GridContent = new GridEdit(_buttonAdd, _list.GridContent);
        }

        /// <summary>Les contacts personnels, lus aussi pour reconnaître un appelant.</summary>
        public static List<DataContactUser> DataContactUserList { get; set; } = new List<DataContactUser>();

        /// <summary>L'annuaire de l'entreprise, lu aussi pour reconnaître un appelant.</summary>
        public static List<DataContactCompany> DataContactCompanyList { get; set; } = new List<DataContactCompany>();

        public ManagePanel Manage { get; set; }

        public Grid GridContent { get; }

        public BackgroundWorker RefreshCompany { get; } = new BackgroundWorker();

        public BackgroundWorker RefreshUser { get; } = new BackgroundWorker();

        /// <summary>
        /// Relit les contacts personnels et l'annuaire de l'entreprise, qui tient aussi les contacts partagés, puis les affiche.
        /// </summary>
        public void RefreshListPerso()
        {
            if (!RefreshUser.IsBusy)
            {
                RefreshUser.RunWorkerAsync();
            }
            if (!RefreshCompany.IsBusy)
            {
                RefreshCompany.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Affiche les deux listes, triées par nom ; un contact personnel partagé, que l'annuaire de l'entreprise tient aussi, une seule fois.
        /// </summary>
        private void ShowContacts()
        {
            List<Grid> rows = new List<Grid>();
            rows.AddRange(DataContactCompanyList.Where(c => c.contactId == null || !DataContactUserList.Any(u => u.contactId == c.contactId)).Select(c => Row(c, c.firstname, c.lastname, c.company, c.mobile, c.GetTelephoneNumber())));
            rows.AddRange(DataContactUserList.Select(c => Row(c, c.firstname, c.lastname, c.company, c.mobile, c.telephone)));
            _list.Clear();
            _list.Initialize(rows.OrderBy(r => (string)r.Tag, StringComparer.CurrentCultureIgnoreCase).ToList());
        }

        public void Clear()
        {
            DataContactUserList = new List<DataContactUser>();
            DataContactCompanyList = new List<DataContactCompany>();
            _list.Clear();
        }

        public void Resize()
        {
            _list.Resize();
        }

        private void OnRefreshed(RunWorkerCompletedEventArgs e, Action store)
        {
            if (e.Error != null)
            {
                Message.Error("(DirectoryPanel::OnRefreshed)", e.Error);
                return;
            }
            store();
            ShowContacts();
            Manage?.DialPanel.Bookmark.Refresh();
        }

        private Grid Row(object contact, string firstname, string lastname, string company, string mobile, string telephone)
        {
            string name = (firstname + " " + lastname).Trim();
            GroupButtonImage buttons = null;
            if (_showButtons)
            {
                ButtonImage bookmark = new ButtonImage("bookmark", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_bookmark"), ToggleBookmark, contact, 25);
                if (Tools.Inst.IsBookmark(contact))
                {
                    bookmark.ActivateProgrammatically();
                }
                buttons = new GroupButtonImage(new List<ButtonImage>
                {
                    bookmark,
                    new ButtonImage("mobile", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_call_mobile"), Call, mobile, 25),
                    new ButtonImage("phone", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_call_phone"), Call, telephone, 25),
                    new ButtonImage("info", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_contact"), ShowContact, contact, 25)
                }, contact, 5);
            }
            Grid row = ListRow.Create(buttons, name, company ?? "", Tools.Inst.FormatNumberToNational(string.IsNullOrWhiteSpace(telephone) ? mobile : telephone));
            row.Tag = (lastname + " " + firstname).Trim();
            return row;
        }

        private void Call(object number)
        {
            ManagePanel.CallPanel.ActiveCall.StartCall((string)number);
        }

        private void ShowContact(object contact)
        {
            if (contact is DataContactUser user)
            {
                _contactPopUp.TypePopup = 2;
                _contactPopUp.Show(user);
            }
            else
            {
                _contactPopUp.TypePopup = 1;
                _contactPopUp.Show((DataContactCompany)contact);
            }
        }

        /// <summary>
        /// Ajoute le contact aux favoris, ou l'en retire.
        /// </summary>
        private void ToggleBookmark(object contact)
        {
            string id = contact is DataContactUser user ? user.contactId : ((DataContactCompany)contact).GetId();
            string type = contact is DataContactUser ? "perso" : string.IsNullOrEmpty(((DataContactCompany)contact).userId) ? "contact" : "user";
            if (Tools.Inst.IsBookmark(contact))
            {
                Tools.Inst.DeleteBookmarkApi(id, type);
            }
            else
            {
                Tools.Inst.AddBookmarkApi(id, type);
            }
            Manage.DialPanel.Bookmark.Refresh();
            ShowContacts();
        }
    }
}
