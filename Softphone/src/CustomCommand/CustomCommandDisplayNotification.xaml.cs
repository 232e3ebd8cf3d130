/*
 * Toast notification part for custom-command information. It loads its XAML content first, then
 * binds the given notification to it.
 */
using System.Windows.Controls;
using jalnorel.WebServices;
using ToastNotifications.Core;

namespace softphone.CustomCommand
{
    public partial class CustomCommandDisplayNotification : NotificationDisplayPart
    {
        public CustomCommandDisplayNotification(CustomCommandNotificationInformation notification)
        {
            InitializeComponent();
            Bind(notification);
        }
    }
}
