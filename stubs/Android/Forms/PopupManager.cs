// Stands in for the Android device/platform: the alerts, action sheets and prompts of Xamarin.Forms.Platform.Android.
// The device shows each one (prints it), keeps a log of them, and answers as the user's tap would: the next queued
// answer if a test or the start program queued one, else accept / the first button / cancel for a prompt.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class PopupManager
    {
        static readonly object s_subscriber = new object();
        static readonly List<Shown> s_shown = new List<Shown>();
        static bool s_subscribed;

        // Next answers, in order: for an alert the text of the button to tap (the accept text answers true, anything
        // else false); for an action sheet the button to tap; for a prompt the text typed and accepted (null cancels).
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        // Everything shown so far, in order.
        public static IReadOnlyList<Shown> ShownAlerts
        {
            get
            {
                lock (s_shown)
                {
                    return s_shown.ToArray();
                }
            }
        }

        public static void Clear()
        {
            lock (s_shown)
            {
                s_shown.Clear();
            }
            while (Answers.TryDequeue(out _))
            {
            }
        }

        internal static void Subscribe()
        {
            if (s_subscribed)
            {
                return;
            }
            s_subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName, (page, args) =>
            {
                var answer = Answers.TryDequeue(out var queued) ? queued : args.Accept ?? args.Cancel;
                Record("Alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray(), answer);
                args.SetResult(args.Accept != null && answer == args.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = (args.Buttons ?? Enumerable.Empty<string>()).ToArray();
                var answer = Answers.TryDequeue(out var queued) ? queued : buttons.FirstOrDefault() ?? args.Cancel ?? args.Destruction;
                Record("ActionSheet", args.Title, null, buttons.Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToArray(), answer);
                args.SetResult(answer);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(s_subscriber, Page.PromptSignalName, (page, args) =>
            {
                var answer = Answers.TryDequeue(out var queued) ? queued : null;
                Record("Prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel }, answer);
                args.SetResult(answer);
            });
        }

        static void Record(string kind, string title, string message, string[] buttons, string answer)
        {
            lock (s_shown)
            {
                s_shown.Add(new Shown(kind, title, message, buttons, answer));
            }
            Console.WriteLine($"[{kind}] {title}: {message} [{string.Join(" | ", buttons)}] -> {answer ?? "(cancel)"}");
        }

        public sealed class Shown
        {
            internal Shown(string kind, string title, string message, string[] buttons, string answer)
            {
                Kind = kind;
                Title = title;
                Message = message;
                Buttons = buttons;
                Answer = answer;
            }

            // "Alert", "ActionSheet" or "Prompt".
            public string Kind { get; }

            public string Title { get; }

            public string Message { get; }

            public IReadOnlyList<string> Buttons { get; }

            // The button tapped, or for a prompt the text accepted (null: cancelled).
            public string Answer { get; }
        }
    }
}
