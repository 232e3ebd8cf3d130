using ToastNotifications;
using ToastNotifications.Core;

namespace softphone.CustomCommand
{
    /// <summary>
    /// La notification des appels en cours : ActiveCall place une ligne par appel dans DisplayPart.stack.
    /// </summary>
    public class CustomCommandNotificationInCall : INotification
    {
        public CustomCommandNotificationInCall(string message, MessageOptions options)
        {
            Message = message;
            Options = options;
            DisplayPart = new CustomCommandDisplayPartInCall(this);
        }

        public string Message { get; }

        public MessageOptions Options { get; }

        public CustomCommandDisplayPartInCall DisplayPart { get; }

        NotificationDisplayPart INotification.DisplayPart => DisplayPart;
    }

    /// <summary>
    /// Une notification d'information : message vocal, fax ou appel manqué.
    /// </summary>
    public class CustomCommandNotificationInformation : INotification
    {
        public CustomCommandNotificationInformation(string message, MessageOptions options)
        {
            Message = message;
            Options = options;
            DisplayPart = new CustomCommandDisplayNotification(this);
        }

        public string Message { get; }

        public MessageOptions Options { get; }

        public NotificationDisplayPart DisplayPart { get; }
    }

    public static class CustomCommandExtensions
    {
        /// <summary>
        /// Crée la notification des appels en cours (étiquette "incall" par défaut) ; l'appelant l'affiche avec Notify.
        /// </summary>
        public static CustomCommandNotificationInCall ShowCustomCommandIncall(this Notifier notifier, MessageOptions options)
        {
            return new CustomCommandNotificationInCall(Tools.Inst.GetStringDB(Tools.table.language, "notification_incall"), options ?? new MessageOptions { Tag = "incall" });
        }
    }
}
