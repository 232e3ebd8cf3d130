// Stand-in for the ToastNotifications package, which is not served here: the members the softphone uses
// (ActiveCall.cs, CustomCommand/*). Notifications are shown in a small topmost window at the bottom right of the
// screen, and removed by a clear strategy or at the end of their lifetime.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime.Clear;

namespace ToastNotifications.Core
{
    /// <summary>
    /// Keeps notifications in a list mirrored by a stack panel in one window that is created on
    /// first use, runs every change on the application dispatcher, and hides the window once the
    /// list is empty.
    /// </summary>
    public class MessageOptions
    {
        /// <summary>What a ClearByTag strategy matches.</summary>
        public object Tag { get; set; }

        /// <summary>How long the notification stays; null: until it is cleared.</summary>
        public TimeSpan? Lifetime { get; set; }
    }

    public interface INotification
    {
        NotificationDisplayPart DisplayPart { get; }
        MessageOptions Options { get; }
    }

    /// <summary>What a notification shows; its data context is the notification.</summary>
    public abstract class NotificationDisplayPart : UserControl
    {
        public INotification Notification { get; private set; }

        protected void Bind<T>(T notification) where T : INotification
        {
            Notification = notification;
            DataContext = notification;
        }
    }
}

namespace ToastNotifications.Lifetime.Clear
{
    public interface IClearStrategy
    {
        IEnumerable<INotification> GetNotificationsToRemove(IEnumerable<INotification> notifications);
    }

    public class ClearByTag : IClearStrategy
    {
        private readonly object _tag;

        public ClearByTag(object tag)
        {
            _tag = tag;
        }

        public IEnumerable<INotification> GetNotificationsToRemove(IEnumerable<INotification> notifications) =>
            notifications.Where(n => Equals(n.Options?.Tag, _tag));
    }
}

namespace ToastNotifications
{
    /// <summary>
    /// Unlike the library's Notifier, which is built with a configuration callback that sets
    /// position, lifetime supervisor and dispatcher, this one takes no configuration and always
    /// places its window 10 pixels in from the bottom-right corner of the work area.
    /// </summary>
    public class Notifier
    {
        private readonly List<INotification> _notifications = new();
        private StackPanel _stack;
        private Window _window;

        private static Dispatcher Dispatcher => Application.Current.Dispatcher;

        public void Notify<T>(Func<T> createNotification) where T : INotification
        {
            Dispatcher.Invoke(() =>
            {
                _window ??= NewWindow();
                T notification = createNotification();
                _notifications.Add(notification);
                _stack.Children.Add(notification.DisplayPart);
                if (notification.Options?.Lifetime is TimeSpan lifetime)
                {
                    DispatcherTimer timer = new() { Interval = lifetime };
                    timer.Tick += (_, _) =>
                    {
                        timer.Stop();
                        Remove(new INotification[] { notification });
                    };
                    timer.Start();
                }

                _window.Show();
            });
        }

        public void ClearMessages(IClearStrategy clearStrategy) =>
            Dispatcher.Invoke(() => Remove(clearStrategy.GetNotificationsToRemove(_notifications).ToList()));

        private void Remove(IEnumerable<INotification> notifications)
        {
            foreach (INotification notification in notifications)
            {
                _notifications.Remove(notification);
                _stack?.Children.Remove(notification.DisplayPart);
            }

            if (_notifications.Count == 0)
            {
                _window?.Hide();
            }
        }

        private Window NewWindow()
        {
            _stack = new StackPanel { Width = 320 };
            Window window = new()
            {
                Content = _stack,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            window.SizeChanged += (_, _) =>
            {
                window.Left = SystemParameters.WorkArea.Right - window.ActualWidth - 10;
                window.Top = SystemParameters.WorkArea.Bottom - window.ActualHeight - 10;
            };
            return window;
        }
    }
}
