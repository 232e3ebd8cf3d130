/*
 * Shows received and sent faxes in one list, newest first, and counts on the left-menu tab the
 * received faxes that arrived while the tab was not selected. RefreshNormal fetches both lists on
 * a worker thread. Its completion handler then raises the tab marker, moves the _lastDate mark and
 * rebuilds the list. Clear resets that mark, so the next refresh only sets a new baseline and
 * leaves the marker alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using jalnorel;
using jalnorel.WebServices;
using Softphone.Sources.Calls;
using Softphone.Sources.UI.Elements;
using softphone;

namespace Softphone.Sources.UI.Panel
{
    /// <summary>
    /// Les fax reçus et envoyés ; l'onglet compte les fax reçus depuis la dernière visite.
    /// </summary>
    public class FaxPanel
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(FaxPanel)));
        private readonly ListVirtual _list = new ListVirtual();
        /// <summary>
        /// Date of the newest received fax seen so far. It is null after construction or Clear, so
        /// the first refresh only records a baseline and adds nothing to the marker.
        /// </summary>
        private DateTime? _lastDate;

        public FaxPanel()
        {
            // Index 0 holds the received faxes and index 1 the sent ones, and the completion
            // handler relies on that order.
            RefreshNormal.DoWork += (sender, e) => e.Result = new[] { Tools.Inst.WindowsApi.WebServices.GetIncomingFax().data, Tools.Inst.WindowsApi.WebServices.GetOutgoingFax().data };
            RefreshNormal.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    Message.Error("(FaxPanel::RefreshNormal)", e.Error);
                    return;
                }
                List<DataFax>[] faxes = (List<DataFax>[])e.Result;
                // Example: with _lastDate at 10:00 and received faxes dated 9:00, 10:30 and 11:00,
                // while the tab is not selected, the marker grows by 2.
                if (MenuLeftTab != null && !MenuLeftTab.IsSelected && _lastDate.HasValue)
                {
                    MenuLeftTab.Marker += faxes[0].Count(fax => fax.date > _lastDate);
                }
                // An empty received list keeps the previous date, or MinValue if there is none, so
                // the mark never moves back.
                _lastDate = faxes[0].Select(fax => fax.date).DefaultIfEmpty(_lastDate ?? DateTime.MinValue).Max();
                _list.Clear();
                _list.Initialize(faxes[0].Select(fax => Row(fax, "fax_received")).Concat(faxes[1].Select(fax => Row(fax, "fax_sent")))
                    .OrderByDescending(row => (DateTime)row.Tag).ToList());
            };
            GridContent = _list.GridContent;
        }

        public ManagePanel Manage { get; set; }

        /// <summary>L'onglet du panneau, qui porte le nombre de nouveaux fax.</summary>
        public MenuLeft.Tab MenuLeftTab { get; set; }

        public Grid GridContent { get; }

        public BackgroundWorker RefreshNormal { get; } = new BackgroundWorker();

        public void Clear()
        {
            _lastDate = null;
            _list.Clear();
        }

        public void Resize()
        {
            _list.Resize();
        }

        private static Grid Row(DataFax fax, string direction)
        {
            Grid row = ListRow.Create(null, Tools.Inst.GetStringDB(Tools.table.language, direction), Tools.SearchInDirectory(fax.number)["identifier"],
                fax.date.ToString("g"), fax.pages + " " + Tools.Inst.GetStringDB(Tools.table.language, "fax_pages"));
            // The date in Tag is the key the list is sorted on, newest first.
            row.Tag = fax.date;
            return row;
        }
    }
}
