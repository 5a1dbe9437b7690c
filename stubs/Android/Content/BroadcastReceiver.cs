// Stands in for the Android device/platform: Android.Content.BroadcastReceiver and the manifest attributes of a receiver.
using System;

namespace Android.Content
{
    /// <summary>
    /// Only OnReceive is declared; Android's receiver also offers GoAsync, result codes and
    /// AbortBroadcast.
    /// </summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public int Priority { get; set; }
    }
}
