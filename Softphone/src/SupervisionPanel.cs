/*
 * Builds the supervision tab from two lists. The first holds the user's supervision buttons, which
 * can be added, edited or removed through the shared EditButtonPopUp. The second holds the lines
 * the user administers, which can be filtered and sorted. The filter box and the sort bar write
 * their choices into the TabControlAdministratedLine model, and ShowLines redraws the lines from
 * its filtered and sorted data. Focus reloads both lists from storage and the line API. It runs
 * each time the grid becomes visible and after every removal, and it asks the dial panel to
 * refresh its buttons so both tabs show the same buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using jalnorel;
using jalnorel.WebServices;
using Softphone.Sources.Calls;
using Softphone.Sources.UI.Elements;
using softphone.Sources.Supervision;
using softphone.UIElementEdit;
using static jalnorel.WindowsApi;

namespace softphone
{
    /// <summary>
    /// L'onglet supervision : les boutons de supervision de l'utilisateur (ajouter, modifier, retirer),
    /// et les lignes qu'il administre, à filtrer et trier.
    /// </summary>
    public class SupervisionPanel
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(SupervisionPanel)));
        private readonly EditButtonPopUp _editButtonPopUp;
        private readonly ListVirtual _buttons = new ListVirtual();
        private readonly ListVirtual _lines = new ListVirtual();
        private readonly TabControlAdministratedLine _model = new TabControlAdministratedLine();
        private readonly SortBar _sortBar;
        private readonly TextBoxEdit _filter = new TextBoxEdit { Margin = new Thickness(10, 10, 10, 5) };
        private readonly ButtonEdit _buttonAdd = new ButtonEdit("supervision_add_button", ColorEdit.Primary);

        public SupervisionPanel(EditButtonPopUp editButtonPopUp)
        {
            _editButtonPopUp = editButtonPopUp;
            // This back-reference lets the popup reach this panel.
            _editButtonPopUp.SupervisionPanel = this;

            _buttonAdd.HorizontalAlignment = HorizontalAlignment.Right;
            _buttonAdd.Margin = new Thickness(0, 0, 20, 10);
            // A new button gets a fresh 32-character hex id and the NoAction function. Its
            // orderTag equals the current number of buttons, so it sorts after the existing ones.
            _buttonAdd.Click += (sender, e) => _editButtonPopUp.Show(new SupervisionData
            {
                id = Guid.NewGuid().ToString("N"),
                label = "",
                function = "NoAction",
                @params = "",
                orderTag = Tools.Inst.GetSupervisions(Tools.Inst.GetUiStorage()).Count
            });

            _filter.ToolTip = Tools.Inst.GetStringDB(Tools.table.language, "administrated_lines_filter");
            _filter.TextChanged += (sender, e) =>
            {
                _model.Filter = _filter.Text;
                ShowLines();
            };
            string[] columns = { "administrated_lines_lastname", "administrated_lines_givenname", "administrated_lines_number", "administrated_lines_mobile", "administrated_lines_email", "administrated_lines_group", "administrated_lines_location" };
            // Each column's callback captures its own index. For example, sorting the number
            // column descending sets SortColumn to "2" and SortReversed to true, and clearing the
            // sort sets the column back to "0".
            _sortBar = new SortBar(columns.Select((title, index) => new SortCol(Tools.Inst.GetStringDB(Tools.table.language, title), new GridLength(1, GridUnitType.Star), state =>
            {
                _model.SortColumn = state == StateCol.no_sort ? "0" : index.ToString();
                _model.SortReversed = state == StateCol.descending;
                ShowLines();
            })).Append(new SortCol("", ListRow.ActionsWidth, null)).ToList());
            _sortBar.GridContent.Margin = new Thickness(10, 0, 10, 5);

            GridContent = new Grid();
            // Six rows hold the elements placed below, in the same order. The buttons list gets
            // one share of the free height and the lines list gets two.
            foreach (GridLength height in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(2, GridUnitType.Star) })
            {
                GridContent.RowDefinitions.Add(new RowDefinition { Height = height });
            }
            TextBlock linesTitle = new TextBlock { Text = Tools.Inst.GetStringDB(Tools.table.language, "administrated_lines_title"), Foreground = ColorEdit.Primary, FontWeight = FontWeights.Medium, Margin = new Thickness(20, 10, 0, 0) };
            UIElement[] rows = { _buttonAdd, _buttons.GridContent, linesTitle, _filter, _sortBar.GridContent, _lines.GridContent };
            for (int i = 0; i < rows.Length; i++)
            {
                Grid.SetRow(rows[i], i);
                GridContent.Children.Add(rows[i]);
            }
            // Reloads both lists each time the tab becomes visible.
            GridContent.IsVisibleChanged += (sender, e) =>
            {
                if (GridContent.IsVisible)
                {
                    Focus();
                }
            };
        }

        public ManagePanel Manage { get; set; }

        /// <summary>L'onglet du panneau.</summary>
        public MenuLeft.Tab MenuLeftTab { get; set; }

        public Grid GridContent { get; }

        /// <summary>
        /// Relit les boutons de supervision et les lignes administrées ; les boutons de l'onglet téléphone suivent.
        /// </summary>
        public void Focus()
        {
            try
            {
                List<SupervisionData> buttons = Tools.Inst.GetSupervisions(Tools.Inst.GetUiStorage());
                _buttons.Clear();
                // Buttons appear in orderTag order. Each row's edit and remove icons carry the
                // SupervisionData as their tag, and the handlers cast it back.
                _buttons.Initialize(buttons.OrderBy(button => button.orderTag).Select(button => ListRow.Create(new GroupButtonImage(new List<ButtonImage>
                {
                    new ButtonImage("info", Tools.Inst.GetStringDB(Tools.table.language, "supervision_edit_button"), tag => _editButtonPopUp.Show((SupervisionData)tag), button, 25),
                    new ButtonImage("close", Tools.Inst.GetStringDB(Tools.table.language, "supervision_remove_button"), RemoveButton, button, 25)
                }, null, 5), button.GetTitle(), button.GetFunction(), Tools.Inst.FormatButtonLineId(button.GetParams() ?? ""))).ToList());

                // The administered lines are rebuilt from scratch on every Focus.
                _model.Data.Clear();
                foreach (PhoneInfo line in Tools.Inst.WindowsApi.GetAdministratedLinesUserInfo())
                {
                    // Takes the first directory contact whose E.164 or S.164 number is among the
                    // line's numbers. With no match, the mobile, email, group and location columns
                    // stay null.
                    DataContactCompany contact = DirectoryPanel.DataContactCompanyList.Find(c => line.e164.Contains(c.e164) || line.s164.Contains(c.s164));
                    // The number column shows the line's first S.164 number, or its first E.164
                    // number when it has no S.164.
                    _model.Data.Add(new ListItemDataAdministratedLine
                    {
                        LastName = line.lastname,
                        GivenName = line.firstname,
                        S164_OR_E164 = line.s164.FirstOrDefault() ?? line.e164.FirstOrDefault(),
                        Mobile = contact?.mobile,
                        Email = contact?.mail,
                        Group = contact?.company,
                        Location = contact?.city
                    });
                }
                ShowLines();
                // When Manage is null, the dial panel refresh is skipped.
                Manage?.DialPanel.RefreshButtons();
            }
            catch (Exception e)
            {
                // A failure anywhere in the reload is logged and not rethrown.
                Message.Error("(SupervisionPanel::Focus)", e);
            }
        }

        public void Resize()
        {
            // The filter height reuses the popup text box height setting, scaled by the zoom.
            _filter.Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form") * Tools.Inst.GetZoom();
            _sortBar.Resize();
            _buttons.Resize();
            _lines.Resize();
        }

        private void RemoveButton(object tag)
        {
            Tools.Inst.RemoveButton((SupervisionData)tag);
            // Re-reads storage so both lists and the dial panel show the removal.
            Focus();
        }

        private void ShowLines()
        {
            _lines.Clear();
            // Line rows have no action group, and their column order matches the sort bar.
            _lines.Initialize(_model.FilteredSortedData.Select(line => ListRow.Create(null, line.LastName, line.GivenName, line.S164_OR_E164, line.Mobile, line.Email, line.Group, line.Location)).ToList());
        }
    }
}
