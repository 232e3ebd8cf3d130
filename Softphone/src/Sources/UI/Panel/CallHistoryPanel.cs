/*
 * Keeps the merged incoming and outgoing calls in _calls and redraws them as ListRow rows under a
 * SortBar whose headers change the sort key and direction. Data arrives either through Initialize,
 * which may raise the tab's missed-call marker, or through the RefreshWithoutMarker worker, which
 * fetches both lists from the web services off the UI thread and shows them without touching the
 * marker. _lastDate holds the newest date seen, so only missed calls after it count as new; Clear
 * resets it.
 */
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
using softphone;
using softphone.UIElementEdit;

namespace Softphone.Sources.UI.Panel
{
    /// <summary>
    /// L'historique des appels entrants et sortants, dans une liste triée par colonne ; l'onglet compte les nouveaux appels manqués.
    /// </summary>
    public class CallHistoryPanel
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(CallHistoryPanel)));
        private readonly ContactPopUp _contactPopUp;
        private readonly ListVirtual _list = new ListVirtual();
        private readonly SortBar _sortBar;
        private List<DataCall> _calls = new List<DataCall>();
        /// <summary>
        /// The default sort is by date, newest first; a column that returns to no sorting falls
        /// back to this.
        /// </summary>
        private Func<DataCall, object> _sortKey = call => call.date;
        private bool _descending = true;
        private MenuLeft.Tab _tab;
        /// <summary>
        /// Null until a first list has been shown; while it is null, no missed call is counted.
        /// </summary>
        private DateTime? _lastDate;

        public CallHistoryPanel(ContactPopUp contactPopUp)
        {
            _contactPopUp = contactPopUp;
            // Both web service calls run on the worker thread; the results are packed into an
            // array and unpacked, in the same order, on completion.
            RefreshWithoutMarker.DoWork += (sender, e) => e.Result = new object[] { Tools.Inst.WindowsApi.WebServices.GetIncomingCall().data, Tools.Inst.WindowsApi.WebServices.GetOutgoingCall().data };
            RefreshWithoutMarker.RunWorkerCompleted += (sender, e) =>
            {
                // A failure is logged and the list already shown stays as it was.
                if (e.Error != null)
                {
                    Message.Error("(CallHistoryPanel::RefreshWithoutMarker)", e.Error);
                    return;
                }
                object[] result = (object[])e.Result;
                Show((List<DataInCall>)result[0], (List<DataOutCall>)result[1], false);
            };

            // The actions column has no callback, so clicking its header does not sort.
            _sortBar = new SortBar(new List<SortCol>
            {
                Column("call_history_panel_type", Type),
                Column("call_history_panel_contact", call => Tools.SearchInDirectory(call.number)["identifier"]),
                Column("call_history_panel_date", call => call.date),
                Column("call_history_panel_duration", call => call.duration),
                new SortCol(Tools.Inst.GetStringDB(Tools.table.language, "call_history_panel_actions"), ListRow.ActionsWidth, null)
            });
            _sortBar.GridContent.Margin = new Thickness(10, 0, 10, 5);
            GridContent = new GridEdit(_sortBar.GridContent, _list.GridContent);
        }

        public ManagePanel Manage { get; set; }

        public Grid GridContent { get; }

        /// <summary>Lit l'historique sans compter ses appels manqués comme nouveaux (à la connexion).</summary>
        public BackgroundWorker RefreshWithoutMarker { get; } = new BackgroundWorker();

        /// <summary>L'onglet du panneau, qui porte le nombre de nouveaux appels manqués.</summary>
        public void EditTab(MenuLeft.Tab tab)
        {
            _tab = tab;
        }

        public void Initialize(List<DataInCall> incoming, List<DataOutCall> outgoing)
        {
            Show(incoming, outgoing, true);
        }

        /// <summary>Le dernier numéro appelé, ou null.</summary>
        public string GetLastOutgoingCall()
        {
            // Only outgoing entries are considered; an empty history gives null, which the redial
            // button ignores.
            return _calls.OfType<DataOutCall>().OrderByDescending(call => call.date).FirstOrDefault()?.number;
        }

        public void Clear()
        {
            _calls = new List<DataCall>();
            _lastDate = null;
            _list.Clear();
        }

        public void Resize()
        {
            _sortBar.Resize();
            _list.Resize();
        }

        private void Show(List<DataInCall> incoming, List<DataOutCall> outgoing, bool marker)
        {
            // Counts only when the tab is not selected and a previous date exists; e.g. with
            // _lastDate at 10:00, missed calls at 09:50 and 10:05 add 1 to the marker.
            if (marker && _tab != null && !_tab.IsSelected && _lastDate.HasValue)
            {
                _tab.Marker += incoming.Count(call => call.missed && call.date > _lastDate);
            }
            _calls = incoming.Cast<DataCall>().Concat(outgoing).ToList();
            // With an empty list the maximum falls back to the previous _lastDate, or MinValue
            // when there is none, so an empty result keeps the previous mark.
            _lastDate = _calls.Select(call => call.date).DefaultIfEmpty(_lastDate ?? DateTime.MinValue).Max();
            ShowRows();
        }

        private void ShowRows()
        {
            // Rows are rebuilt completely on every refresh or sort change.
            IEnumerable<DataCall> sorted = _descending ? _calls.OrderByDescending(_sortKey) : _calls.OrderBy(_sortKey);
            _list.Clear();
            _list.Initialize(sorted.Select(call => ListRow.Create(ListRow.NumberButtons(call.number, _contactPopUp),
                Type(call), Tools.SearchInDirectory(call.number)["identifier"], call.date.ToString("g"), Tools.Inst.GetTimeFormat(call.duration))).ToList());
        }

        private SortCol Column(string title, Func<DataCall, object> sortKey)
        {
            return new SortCol(Tools.Inst.GetStringDB(Tools.table.language, title), new GridLength(1, GridUnitType.Star), state =>
            {
                // no_sort goes back to the date key, and every state other than ascending sorts in
                // descending order.
                _sortKey = state == StateCol.no_sort ? call => call.date : sortKey;
                _descending = state != StateCol.ascending;
                ShowRows();
            });
        }

        private static string Type(DataCall call)
        {
            // Incoming calls are split into missed and answered; anything else is outgoing.
            string type = call is DataInCall incoming ? (incoming.missed ? "call_history_missed" : "call_history_incoming") : "call_history_outgoing";
            return Tools.Inst.GetStringDB(Tools.table.language, type);
        }
    }
}
