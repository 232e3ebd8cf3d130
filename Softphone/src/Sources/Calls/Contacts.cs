using static jalnorel.WindowsApi;
using static jalnorel.WindowsApi.CallInfo;
using softphone;
using Softphone.Sources.UI;
using Softphone.Sources.UI.Elements;
using System;
using System.Linq;

namespace Softphone.Sources.Calls
{
    /// <summary>
    /// Bridge between ContactApp and ContactNotif.
    /// Allow component to communicate onto a common class.
    /// </summary>
    public class Contacts
    {
        /// <summary>
        /// Contact app instance.
        /// </summary>
        public ContactApp ContactApp;

        /// <summary>
        /// Contact notification instance.
        /// </summary>
        public ContactNotif ContactNotif;

        public Contacts(ContactApp app, ContactNotif notif)
        {
            ContactApp = app;
            ContactNotif = notif;
        }
    }

    /// <summary>
    /// Holds one contact entry. The first constructor leaves Firstname and Lastname null, and the
    /// second leaves Number and Time null. Neither constructor sets State, so it keeps the enum
    /// default.
    /// </summary>
    public class Contact
    {
        private string firstname;
        public string Firstname
        {
            get { return firstname; }
            set { firstname = value; }
        }

        private string lastname;
        public string Lastname
        {
            get { return lastname; }
            set { lastname = value; }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string number;
        public string Number
        {
            get { return number; }
            set { number = value; }
        }

        private string mail;
        public string Mail
        {
            get { return mail; }
            set { mail = value; }
        }

        private CallInfo.State state;
        public CallInfo.State State
        {
            get { return state; }
            set { state = value; }
        }

        private GroupButtonImage gp_btn_img;
        public GroupButtonImage GroupButtonImage
        {
            get { return gp_btn_img; }
            set { gp_btn_img = value; }
        }

        private string time;
        public string Time
        {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// Init Contact properties with args and re-format number if it's a phone number.
        /// </summary>
        public Contact(string _name, string _number, string _mail, GroupButtonImage _btn, string _time)
        {
            // The name also goes through national number formatting, so an entry whose name is a
            // phone number is shown like the number.
            name = Tools.Inst.FormatNumberToNational(_name);
            // Number is kept in E.164 form.
            number = Tools.Inst.FormatNumberToE164(_number);
            mail = _mail;
            gp_btn_img = _btn;
            time = _time;
        }

        /// <summary>
        /// Init Contact properties with args, building the name from first and last name.
        /// </summary>
        public Contact(string _firstname, string _lastname, string _mail, GroupButtonImage _btn)
        {
            firstname = _firstname;
            lastname = _lastname;
            // Trim removes the separator when one part is missing. "Ann" and "" give "Ann", and
            // two nulls give "" because string concatenation treats null as empty.
            name = (_firstname + " " + _lastname).Trim();
            mail = _mail;
            gp_btn_img = _btn;
        }
    }
}
