using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using jalnorel;
using jalnorel.WebServices;
using Softphone.Sources.Calls;
using Softphone.Sources.UI.Elements;

namespace softphone
{
    /// <summary>
    /// Les favoris de l'onglet téléphone : les contacts de l'annuaire que l'utilisateur a mis en favori, chacun avec son bouton d'appel.
    /// </summary>
    public class Bookmark
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(Bookmark)));
        private readonly ListVirtual _list = new ListVirtual();

        public Grid GridContent => _list.GridContent;

        /// <summary>
        /// Relit les favoris (uiStorage) et les retrouve dans l'annuaire.
        /// </summary>
        public void Refresh()
        {
            try
            {
                // The bookmarks are stored on Tools even when none of them is found in the
                // directory.
                List<ContactBookmark> bookmarks = Tools.Inst.GetBookmarkStorage(Tools.Inst.GetUiStorage());
                Tools.Inst.ContactBookmarksList = bookmarks;
                List<Grid> rows = new List<Grid>();
                foreach (ContactBookmark bookmark in bookmarks)
                {
                    // A "perso" bookmark is looked up among personal contacts by contactId. Any
                    // other type, including null, is looked up among company contacts by GetId().
                    if (bookmark.type == "perso")
                    {
                        DataContactUser user = DirectoryPanel.DataContactUserList.Find(c => c.contactId == bookmark.id);
                        // A bookmark with no matching contact is skipped and gets no row.
                        if (user != null)
                        {
                            // The mobile number is used when the telephone is null, empty or
                            // whitespace.
                            rows.Add(Row(user.firstname + " " + user.lastname, string.IsNullOrWhiteSpace(user.telephone) ? user.mobile : user.telephone));
                        }
                    }
                    else
                    {
                        DataContactCompany contact = DirectoryPanel.DataContactCompanyList.Find(c => c.GetId() == bookmark.id);
                        if (contact != null)
                        {
                            // ?? falls back only on null, so an empty number from
                            // GetTelephoneNumber is kept.
                            rows.Add(Row(contact.firstname + " " + contact.lastname, contact.GetTelephoneNumber() ?? contact.mobile));
                        }
                    }
                }
                // All rows are built before the list is cleared. An exception in the loop leaves
                // the previous favourites on screen.
                _list.Clear();
                _list.Initialize(rows);
            }
            catch (Exception e)
            {
                Message.Error("(Bookmark::Refresh)", e);
            }
        }

        private static Grid Row(string name, string number)
        {
            // The raw number is the button tag, and the handler casts it back to string to start
            // the call. Only the displayed copy is formatted.
            GroupButtonImage buttons = new GroupButtonImage(new List<ButtonImage>
            {
                new ButtonImage("phone", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_call_phone"), tag => ManagePanel.CallPanel.ActiveCall.StartCall((string)tag), number, 25)
            }, null, 5);
            // Trim removes the space left by an empty first or last name. For example, "" + " " +
            // a last name shows only the last name.
            return ListRow.Create(buttons, name.Trim(), Tools.Inst.FormatNumberToNational(number));
        }
    }
}
