// Stands in for the Android device/platform: Android.Content.Intent, a message to start an activity or send a broadcast.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        NewDocument = 0x80000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// This stub ignores the packageContext argument, unlike Android, which takes the package
        /// name from it to build the component the intent names.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        // The class the intent names (an activity or a broadcast receiver of the app).
        internal Type ComponentType { get; }

        /// <summary>
        /// This stub's chooser does not copy the target's URI grant flags, unlike Android, which
        /// does. It also stores the title even when the title is null.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser._extras[ExtraIntent] = target;
            chooser._extras[ExtraTitle] = title;
            return chooser;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        // Same action, data, type and class: what makes two intents the same for PendingIntent and alarms.
        internal bool FilterEquals(Intent other)
        {
            return other != null && Action == other.Action && Type == other.Type && ComponentType == other.ComponentType
                && Data?.ToString() == other.Data?.ToString();
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }
            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }
            if (Type != null)
            {
                parts.Add("typ=" + Type);
            }
            if (Flags != 0)
            {
                parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            }
            if (ComponentType != null)
            {
                parts.Add("cmp=" + ComponentType.FullName);
            }
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}
