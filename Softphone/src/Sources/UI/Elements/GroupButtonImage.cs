/*
 * Builds a horizontal, right-aligned row of image buttons and decides which of the given buttons
 * to show. When a contact object is supplied, the buttons named "bookmark", "mobile" and "phone"
 * appear only if the contact has a matching number, and buttons with any other name always appear.
 * Without a contact, only buttons whose Tag is set are added. Each shown button follows a hidden
 * separator of the given width that serves as spacing. The full list is kept so FindButton can
 * look up any button by name, shown or not.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using log4net;
using jalnorel;
using jalnorel.WebServices;

namespace Softphone.Sources.UI.Elements
{
    public class GroupButtonImage
    {
        private readonly WindowMessage Message = new(LogManager.GetLogger(typeof(GroupButtonImage)));

        private StackPanel _stackPanel;
        private List<ButtonImage> _buttonList;

        /// <summary>
        /// Counts panel children, so the separators are included: two shown buttons give 4.
        /// </summary>
        public int NbButton => _stackPanel.Children.Count;

        public StackPanel StackPanel
        {
            get => _stackPanel;
            set => _stackPanel = value;
        }

        // Constructor
        public GroupButtonImage(List<ButtonImage> _lst_buttons,
            object parentList = null,
            int separator = 7)
        {
            // The caller's list reference is stored as is, so FindButton searches the same list
            // object the caller holds, including buttons left off the panel.
            _buttonList = _lst_buttons;

            _stackPanel = new()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 3, 0)
            };

            // Empty strings mean "no number". They stay empty when parentList is neither contact
            // type, so bookmark, mobile and phone are then all skipped while other names are still
            // added.
            string mobile = "";
            string telephone = "";

            if (parentList != null)
            {
                if (parentList is DataContactCompany)
                {
                    mobile = (parentList as DataContactCompany).mobile;
                    telephone = (parentList as DataContactCompany).GetTelephoneNumber();
                }
                else if (parentList is DataContactUser)
                {
                    mobile = (parentList as DataContactUser).mobile;
                    telephone = (parentList as DataContactUser).telephone;
                }
                _buttonList.ForEach(btn =>
                {
                    switch (btn.Name)
                    {
                        case "bookmark":
                            // The bookmark needs at least one usable number: a contact with only a
                            // mobile still gets it, while one with both fields blank or whitespace
                            // does not.
                            if (!string.IsNullOrWhiteSpace(mobile) || !string.IsNullOrWhiteSpace(telephone))
                            {
                                // Hidden, not Collapsed, so the separator keeps its width in
                                // layout and acts as a gap before the button.
                                _stackPanel.Children.Add(new Separator { Width = separator, Visibility = Visibility.Hidden });
                                _stackPanel.Children.Add(btn.ViewBoxContent);
                            }
                            break;

                        case "mobile":
                            if (!string.IsNullOrWhiteSpace(mobile))
                            {
                                _stackPanel.Children.Add(new Separator { Width = separator, Visibility = Visibility.Hidden });
                                _stackPanel.Children.Add(btn.ViewBoxContent);
                            }
                            break;

                        case "phone":
                            if (!string.IsNullOrWhiteSpace(telephone))
                            {
                                _stackPanel.Children.Add(new Separator { Width = separator, Visibility = Visibility.Hidden });
                                _stackPanel.Children.Add(btn.ViewBoxContent);
                            }
                            break;

                        default:
                            _stackPanel.Children.Add(new Separator { Width = separator, Visibility = Visibility.Hidden });
                            _stackPanel.Children.Add(btn.ViewBoxContent);
                            break;
                    }
                });
            }
            else
            {
                _buttonList.ForEach(btn =>
                {
                    // With no contact to test against, a non-null Tag is the only condition for
                    // showing a button.
                    if (btn.Tag != null)
                    {
                        _stackPanel.Children.Add(new Separator { Width = separator, Visibility = Visibility.Hidden });
                        _stackPanel.Children.Add(btn.ViewBoxContent);
                    }
                });
            }
        }

        /// <summary>Permet de trouver un bouton dans la liste des boutons connus
        /// </summary>
        /// <param name="name">Nom du bouton à trouver</param>
        /// <returns>Bouton si trouvé, sinon retourne un null</returns>
        public ButtonImage FindButton(string name)
        {
            // Any exception is logged and turned into null, so callers handle it the same way as
            // an unknown name.
            try
            {
                return _buttonList.Find(x => x.Name == name);
            }
            catch (Exception e)
            {
                Message.Error("(GroupButtonImage:FindButton)", e);
                return null;
            }
        }
    }
}
