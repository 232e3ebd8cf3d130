using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using jalnorel;
using jalnorel.WebServices;
using Softphone.Sources.Calls;
using Softphone.Sources.UI.Elements;
using softphone;
using softphone.UIElementEdit;
using ProgressBar = Softphone.Sources.UI.Elements.ProgressBar;

namespace Softphone.Sources.UI.Panel
{
    /// <summary>
    /// La messagerie vocale : les messages (appelant, date, durée) et le remplissage de la boîte ; l'onglet compte les messages non lus.
    /// </summary>
    public class MevoPanel
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(MevoPanel)));
        private readonly ContactPopUp _contactPopUp;
        private readonly ListVirtual _list = new ListVirtual();
        private readonly ProgressBar _quota = new ProgressBar();

        public MevoPanel(ContactPopUp contactPopUp)
        {
            _contactPopUp = contactPopUp;
            // The completed handler casts this result to Mevo.
            RefreshNormal.DoWork += (sender, e) => e.Result = Tools.Inst.WindowsApi.WebServices.GetMevo();
            RefreshNormal.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    Message.Error("(MevoPanel::RefreshNormal)", e.Error);
                    return;
                }
                Initialize((Mevo)e.Result);
            };
            _quota.GridContent.Margin = new Thickness(20, 0, 20, 10);
            _quota.GridContent.Background = ColorEdit.Primary; // la jauge écrit ses chiffres et sa partie vide en blanc
            GridContent = new GridEdit(_quota.GridContent, _list.GridContent);
        }

        public ManagePanel Manage { get; set; }

        /// <summary>L'onglet du panneau, qui porte le nombre de messages non lus.</summary>
        public MenuLeft.Tab MenuLeftTab { get; set; }

        public Grid GridContent { get; }

        public BackgroundWorker RefreshNormal { get; } = new BackgroundWorker();

        public void Initialize(Mevo mevo)
        {
            // The gauge shows the number of messages against the quota.
            _quota.Intitialize(mevo.messages.Count, mevo.quota);
            if (MenuLeftTab != null && !MenuLeftTab.IsSelected)
            {
                // The count is assigned rather than added: it always shows the total number of
                // unread messages. An open tab keeps its previous count.
                MenuLeftTab.Marker = mevo.messages.Count(message => message.unread);
            }
            _list.Clear();
            // Messages are shown newest first. The last column holds the unread label or an empty
            // string, so every row has four text columns.
            _list.Initialize(mevo.messages.OrderByDescending(message => message.date).Select(message => ListRow.Create(ListRow.NumberButtons(message.from, _contactPopUp),
                Tools.SearchInDirectory(message.from)["identifier"], message.date.ToString("g"), Tools.Inst.GetTimeFormat(message.duration),
                message.unread ? Tools.Inst.GetStringDB(Tools.table.language, "mevo_unread") : "")).ToList());
        }

        public void Clear()
        {
            // Clear empties the gauge and the list; it leaves the tab's count as it is.
            _quota.Intitialize(0, 0);
            _list.Clear();
        }

        public void Resize()
        {
            _quota.Resize();
            _list.Resize();
        }
    }
}
