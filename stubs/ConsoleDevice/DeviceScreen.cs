// Stands in for the phone's own system UI in the console host: the dialogs Android itself puts over an app
// (permission requests) and its short notices (a link or file handed to another app), which the console shows.
using System;
using System.Collections.Generic;

namespace ConsoleDevice
{
    /// <summary>A dialog of the system over the app; the user answers by picking one of the buttons.</summary>
    public sealed class SystemDialog
    {
        private readonly Action<int> _answered;

        public SystemDialog(string title, string message, IReadOnlyList<string> buttons, Action<int> answered)
        {
            Title = title;
            Message = message;
            Buttons = buttons ?? throw new ArgumentNullException(nameof(buttons));
            _answered = answered ?? throw new ArgumentNullException(nameof(answered));
        }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Closes the dialog with the button at the given index.</summary>
        public void Answer(int button)
        {
            if (button < 0 || button >= Buttons.Count) throw new ArgumentOutOfRangeException(nameof(button));
            if (!DeviceScreen.Remove(this)) return;
            _answered(button);
        }
    }

    public static class DeviceScreen
    {
        private static readonly object Gate = new object();
        private static readonly List<SystemDialog> OpenDialogs = new List<SystemDialog>();
        private static readonly Queue<string> PendingNotices = new Queue<string>();

        /// <summary>Raised whenever a dialog opens or closes or a notice arrives.</summary>
        public static event Action Changed;

        /// <summary>Open dialogs, oldest first; the newest is on top.</summary>
        public static IReadOnlyList<SystemDialog> Dialogs
        {
            get { lock (Gate) return OpenDialogs.ToArray(); }
        }

        public static void Show(SystemDialog dialog)
        {
            lock (Gate) OpenDialogs.Add(dialog ?? throw new ArgumentNullException(nameof(dialog)));
            Changed?.Invoke();
        }

        /// <summary>A one-line message of the system (like a toast); the console prints it once.</summary>
        public static void Notify(string text)
        {
            lock (Gate) PendingNotices.Enqueue(text);
            Changed?.Invoke();
        }

        /// <summary>Takes the notices not yet shown.</summary>
        public static IReadOnlyList<string> TakeNotices()
        {
            lock (Gate)
            {
                var notices = PendingNotices.ToArray();
                PendingNotices.Clear();
                return notices;
            }
        }

        internal static bool Remove(SystemDialog dialog)
        {
            bool removed;
            lock (Gate) removed = OpenDialogs.Remove(dialog);
            if (removed) Changed?.Invoke();
            return removed;
        }
    }
}
