/*
 * Toast notification part for a custom command during a call. It loads its XAML content first,
 * then binds the given notification to it.
 */
using System.Windows;
using System.Windows.Controls;
using jalnorel.WebServices;
using ToastNotifications.Core;

namespace softphone.CustomCommand
{
    public partial class CustomCommandDisplayPartInCall : NotificationDisplayPart
    {
        public CustomCommandDisplayPartInCall(CustomCommandNotificationInCall notification)
        {
            InitializeComponent();
            Bind(notification);
        }
    }
}
