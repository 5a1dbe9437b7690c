// Stands in for the Android device/platform: Android.App.AlarmManager and PendingIntent. The device's alarm clock
// really sends each armed broadcast on a timer to the receiver class the intent names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        CancelCurrent = 0x10000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(int requestCode, Intent intent)
        {
            RequestCode = requestCode;
            Intent = intent;
        }

        internal int RequestCode { get; }

        internal Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(requestCode, intent);
        }

        // Two pending intents are the same when their request codes and intents match.
        internal bool SameAs(PendingIntent other)
        {
            return RequestCode == other.RequestCode && Intent.FilterEquals(other.Intent);
        }

        // Sends the broadcast: the receiver class is created and its OnReceive runs on the main thread.
        internal void Send()
        {
            var receiver = (BroadcastReceiver)Activator.CreateInstance(Intent.ComponentType);
            receiver.OnReceive(Application.Context, Intent);
        }
    }

    public sealed class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Instance = new AlarmManager();

        readonly List<Alarm> _alarms = new List<Alarm>();

        AlarmManager()
        {
        }

        // What is armed now, for a test to look at.
        public IReadOnlyList<ArmedAlarm> Armed
        {
            get
            {
                lock (_alarms)
                {
                    return _alarms.Select(a => new ArmedAlarm(a.Operation.Intent.ComponentType, a.Operation.RequestCode, a.IntervalMillis)).ToArray();
                }
            }
        }

        // Arms a repeating alarm; an alarm with the same pending intent is replaced, not duplicated.
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            var now = type == AlarmType.ElapsedRealtime || type == AlarmType.ElapsedRealtimeWakeup
                ? SystemClock.ElapsedRealtime()
                : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var alarm = new Alarm(operation, intervalMillis);
            lock (_alarms)
            {
                foreach (var old in _alarms.Where(a => a.Operation.SameAs(operation)).ToList())
                {
                    old.Timer.Dispose();
                    _alarms.Remove(old);
                }
                _alarms.Add(alarm);
                alarm.Timer = new Timer(_ => Deliver(alarm), null, Math.Max(0, triggerAtMillis - now), intervalMillis);
            }
            Console.WriteLine($"I/AlarmManager: set repeating {type} in {Math.Max(0, triggerAtMillis - now)} ms every {intervalMillis} ms: {operation.Intent}");
        }

        // The device's clock jumps to the armed alarms: each sends its broadcast now and then again every interval.
        // Returns when every receiver's OnReceive has returned; gives the number of broadcasts sent.
        public int FireAlarmsNow()
        {
            Alarm[] due;
            lock (_alarms)
            {
                due = _alarms.ToArray();
                foreach (var alarm in due)
                {
                    alarm.Timer.Change(alarm.IntervalMillis, alarm.IntervalMillis);
                }
            }
            foreach (var alarm in due)
            {
                Looper.MainLooper.Run(() => Send(alarm));
            }
            return due.Length;
        }

        void Deliver(Alarm alarm)
        {
            Looper.MainLooper.Post(() => Send(alarm));
        }

        static void Send(Alarm alarm)
        {
            Console.WriteLine("I/AlarmManager: broadcast " + alarm.Operation.Intent);
            alarm.Operation.Send();
        }

        sealed class Alarm
        {
            public Alarm(PendingIntent operation, long intervalMillis)
            {
                Operation = operation;
                IntervalMillis = intervalMillis;
            }

            public PendingIntent Operation { get; }

            public long IntervalMillis { get; }

            public Timer Timer { get; set; }
        }

        public sealed class ArmedAlarm
        {
            internal ArmedAlarm(Type receiver, int requestCode, long intervalMillis)
            {
                Receiver = receiver;
                RequestCode = requestCode;
                IntervalMillis = intervalMillis;
            }

            public Type Receiver { get; }

            public int RequestCode { get; }

            public long IntervalMillis { get; }
        }
    }
}
