/*
 * Shows a modal message window on the application's UI thread and returns which button closed it.
 * Show replaces the title, message and confirm flag kept from the constructor. ShowDialog then
 * builds a new window each time, with OK alone or with Yes and No, and blocks until the window
 * closes.
 */
using jalnorel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using softphone.UIElementEdit;

namespace softphone
{
    /// <summary>
    /// Fenêtre de message modale. Avec confirmation, elle propose Oui / Non et rend Yes ou No ; sinon OK.
    /// </summary>
    public class MessagePopUp
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(MessagePopUp)));
        private string _title;
        private string _message;
        private bool _confirm;

        public MessagePopUp(string title, string message, bool confirm)
        {
            _title = title;
            _message = message;
            _confirm = confirm;
        }

        public MessageBoxResult Show(string title, string message, bool confirm)
        {
            _title = title;
            _message = message;
            _confirm = confirm;
            Message.Debug("(MessagePopUp::Show) " + title + " : " + message);
            // Dispatcher.Invoke lets callers on any thread open the dialog and still receive its
            // result.
            return Application.Current.Dispatcher.Invoke(ShowDialog);
        }

        private MessageBoxResult ShowDialog()
        {
            // This default is kept when the window closes any other way, such as through the
            // title-bar close button: No with confirmation, OK without.
            MessageBoxResult result = _confirm ? MessageBoxResult.No : MessageBoxResult.OK;
            Window window = new Window
            {
                Title = _title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Background = ColorEdit.Beige
            };
            // The main window becomes the owner only when it is visible, because WPF refuses an
            // owner that has not been shown. Without an owner, CenterOwner has nothing to centre
            // on.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                window.Owner = Application.Current.MainWindow;
            }

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // The first button is Yes or OK, and only this button changes the result before
            // closing.
            buttons.Children.Add(NewButton(_confirm ? "yes" : "ok", ColorEdit.Primary, () =>
            {
                result = _confirm ? MessageBoxResult.Yes : MessageBoxResult.OK;
                window.Close();
            }));
            if (_confirm)
            {
                // No only closes the window, leaving the default result No.
                buttons.Children.Add(NewButton("no", ColorEdit.Red, window.Close));
            }

            StackPanel content = new StackPanel { Margin = new Thickness(20), MaxWidth = 400 };
            // The font sizes reuse the add-contact popup settings.
            content.Children.Add(new TextBlock { Text = _title, FontWeight = FontWeights.Medium, Foreground = ColorEdit.Primary, FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size"), Margin = new Thickness(0, 0, 0, 10) });
            content.Children.Add(new TextBlock { Text = _message, TextWrapping = TextWrapping.Wrap, Foreground = ColorEdit.Anthracite, FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size"), Margin = new Thickness(0, 0, 0, 20) });
            content.Children.Add(buttons);
            window.Content = content;
            window.ShowDialog();
            return result;
        }

        private static Button NewButton(string textKey, Brush background, System.Action onClick)
        {
            ButtonEdit button = new ButtonEdit(textKey, background)
            {
                Width = Tools.Inst.GetDoubleDB("add_contact_popup_button_width"),
                Margin = new Thickness(10, 0, 0, 0)
            };
            button.Click += (sender, e) => onClick();
            return button;
        }
    }
}
