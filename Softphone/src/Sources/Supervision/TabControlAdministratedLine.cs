/*
 * Holds the administrated-line rows and derives a filtered, then sorted, view of them.
 * FilteredData keeps the rows in which any of seven text fields contains Filter, ignoring case.
 * FilteredSortedData orders that result by the column that SortColumn names, ascending unless
 * SortReversed is set. Both are recomputed on every read from the current Data, so each get builds
 * new collections.
 */
using System.Collections.ObjectModel;
using System.Linq;
using jalnorel.WebServices;

namespace softphone.Sources.Supervision
{
    public class TabControlAdministratedLine : TabControlDirectoryModel
    {
        /// <summary>
        /// Getter-only, so the collection instance never changes and rows are added or removed in
        /// place.
        /// </summary>
        public ObservableCollection<ListItemDataAdministratedLine> Data { get; } = new ObservableCollection<ListItemDataAdministratedLine>();

        /// <summary>
        /// SortColumn "0" to "6" selects last name, given name, number, mobile, email, group and
        /// location. Any other value, including null, leaves tmp null, so the property returns null
        /// rather than an unsorted list. OrderBy is stable, so rows with equal keys keep their
        /// filtered order, and null keys sort first.
        /// </summary>
        public ObservableCollection<ListItemDataAdministratedLine> FilteredSortedData
        {
            get
            {
                ObservableCollection<ListItemDataAdministratedLine> tmp = null;

                if (!SortReversed)
                {
                    if (SortColumn == "0")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderBy(i => i.LastName));
                    }
                    else if (SortColumn == "1")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderBy(i => i.GivenName));
                    }
                    else if (SortColumn == "2")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderBy(i => i.S164_OR_E164));
                    }
                    else if (SortColumn == "3")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderBy(i => i.Mobile));
                    }
                    else if (SortColumn == "4")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderBy(i => i.Email));
                    }
                    else if (SortColumn == "5")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderBy(i => i.Group));
                    }
                    else if (SortColumn == "6")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderBy(i => i.Location));
                    }
                }
                else
                {
                    // The same column mapping applied in descending order, e.g. keys "a" and "b"
                    // come out as "b" then "a".
                    if (SortColumn == "0")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderByDescending(i => i.LastName));
                    }
                    else if (SortColumn == "1")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderByDescending(i => i.GivenName));
                    }
                    else if (SortColumn == "2")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderByDescending(i => i.S164_OR_E164));
                    }
                    else if (SortColumn == "3")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderByDescending(i => i.Mobile));
                    }
                    else if (SortColumn == "4")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderByDescending(i => i.Email));
                    }
                    else if (SortColumn == "5")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderByDescending(i => i.Group));
                    }
                    else if (SortColumn == "6")
                    {
                        tmp = new ObservableCollection<ListItemDataAdministratedLine>(FilteredData.OrderByDescending(i => i.Location));
                    }
                }

                return tmp;
            }
        }

        public ObservableCollection<ListItemDataAdministratedLine> FilteredData
        {
            get
            {
                // With no filter this returns Data itself, not a copy, so callers see the live
                // collection.
                if (Filter == null || Filter.Length == 0)
                {
                    return Data;
                }
                else
                {
                    ObservableCollection<ListItemDataAdministratedLine> tmp = new ObservableCollection<ListItemDataAdministratedLine>();
                    foreach (ListItemDataAdministratedLine item in Data)
                    {
                        // Fields are tested in this order, and the first match adds the row, so a
                        // row matching several fields is still added only once. Blank fields are
                        // skipped; e.g. filter "PAR" matches a location "Paris" because both sides
                        // are lowered.
                        if (!string.IsNullOrWhiteSpace(item.GivenName) && item.GivenName.ToLower().Contains(Filter.ToLower()))
                            tmp.Add(item);
                        else if (!string.IsNullOrWhiteSpace(item.LastName) && item.LastName.ToLower().Contains(Filter.ToLower()))
                            tmp.Add(item);
                        else if (!string.IsNullOrWhiteSpace(item.S164_OR_E164) && item.S164_OR_E164.ToLower().Contains(Filter.ToLower()))
                            tmp.Add(item);
                        else if (!string.IsNullOrWhiteSpace(item.Mobile) && item.Mobile.ToLower().Contains(Filter.ToLower()))
                            tmp.Add(item);
						else if (!string.IsNullOrWhiteSpace(item.Email) && item.Email.ToLower().Contains(Filter.ToLower()))
							tmp.Add(item);
                        else if (!string.IsNullOrWhiteSpace(item.Group) && item.Group.ToLower().Contains(Filter.ToLower()))
                            tmp.Add(item);
                        else if (!string.IsNullOrWhiteSpace(item.Location) && item.Location.ToLower().Contains(Filter.ToLower()))
                            tmp.Add(item);
                    }
                    return tmp;
                }
            }
        }

    }
}
