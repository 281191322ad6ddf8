using System;

namespace TimeProvider.source
{
    public static class DateTimeProvider
    {
        /// <summary>
        /// Tolerance in seconds for calling device and synced times equal in the log text.
        /// </summary>
        private const int DIFFERENCE_SECONDS_TO_CONSIDER_TIMES_SAME = 5;

        public static ITimeProvider Implementation {
            // Readable only inside this assembly; callers outside read time through the static
            // properties below.
            internal get { return _implementation; }
            set 
            {
                _implementation = value;
                // Fires on every assignment, including null or the same instance, so handlers may
                // run several times without a change.
                ImplementationUpdated?.Invoke(typeof(DateTimeProvider), EventArgs.Empty);                
            } 
        }

        public static long? EnvironmentTimeOffsetSeconds
        { 
            get { return _environmentTimeOffsetSeconds; }
            set 
            {
                _environmentTimeOffsetSeconds = value;
                ImplementationUpdated?.Invoke(typeof(DateTimeProvider), EventArgs.Empty);
            } 
        }

        private static readonly DefaultTimeProvider DefaultTimeProvider = new DefaultTimeProvider();
        private static ITimeProvider _implementation;
        private static long? _environmentTimeOffsetSeconds;        

        /// <summary>
        /// This event fires when the Implementation property or the EnvironmentTimeOffsetSeconds property is assigned.
        /// The DateTimeProvider type is sent along as the sender.
        /// If it is called multiple times, please use the HasSyncedWithServer check in your event
        /// to check if the implementation has synced with the server.
        /// Do not update the Implementation from within this event or it will loop infinitely.
        /// </summary>
        public static event EventHandler ImplementationUpdated;
        
        private static ITimeProvider TimeProviderInUse
        {
            get
            {
                // if no implementation is set or the implementation hasn't synced with server, return a default time provider
                if (Implementation == null || !Implementation.HasSyncedWithServer)
                {
                    return DefaultTimeProvider;
                }
                return Implementation;
            }
        }

        /// <summary>
        /// Gets the UtcNow time from the remote server. If an implementation is set, then this value can be updated up over the network.
        /// Until the implementation has synced with the server, the device time is returned.
        /// </summary>
        public static DateTime UtcNowServerTime
        { 
            get { return TimeProviderInUse.UtcNowServerTime; } 
        }

        /// <summary>
        /// Gets the Time traveled time. Use if you would like to just check if the time provider is time traveled for testing.
        /// </summary>
        public static DateTime UtcNowTimeTraveled
        { 
            get { return TimeProviderInUse.UtcNowTimeTraveled; } 
        }

        /// <summary>
        /// Gets the UtcNow server time shifted by EnvironmentTimeOffsetSeconds, if set.
        /// </summary>
        public static DateTime UtcNowEnvironmentDefault
        { 
            // A null offset adds zero seconds; an offset of -3600 gives the synced time one hour
            // earlier.
            get { return UtcNowServerTime.AddSeconds(_environmentTimeOffsetSeconds ?? 0); } 
        }

        /// <summary>
        /// Gets the UtcNow time from the local phone. This value is not synchronized with a date time server.
        /// Do not use this for gameplay as the clock on most phones and devices are easily forged.
        /// </summary>
        public static DateTime UtcNowDeviceTime 
        { 
            get { return DateTime.UtcNow; } 
        }

        /// <summary>
        /// Used for logs to debug
        /// </summary>
        public static string LocalNowTimeForLogs
        {
            get
            {
                // Labelled server time but read from the travelled value, so a time travel shift
                // shows up in logs.
                var serverTime = UtcNowTimeTraveled.ToLocalTime();
                var deviceTime = UtcNowDeviceTime.ToLocalTime();
                // Must come before the comparison: until a sync, both values come from the device
                // clock, and Implementation may be null, which the branches below dereference.
                if (!HasSyncedWithServer)
                {
                    return $"Device time: ({deviceTime:O}). The server time sync has not happened yet.";
                }

                // Compares as an absolute tick difference, so the device clock may run ahead of or
                // behind the synced time; a 4.9 second gap counts as the same, a 5 second gap does
                // not.
                if (Math.Abs((serverTime - deviceTime).Ticks) < TimeSpan.TicksPerSecond * DIFFERENCE_SECONDS_TO_CONSIDER_TIMES_SAME)
                {
                    return $"Device and Server Synced (Time Travel applied if set) times are within ({DIFFERENCE_SECONDS_TO_CONSIDER_TIMES_SAME}) seconds: ({serverTime:O}" + " - " + Implementation.GetType().Name + ")";
                }
                else
                {
                    return $"Device time: ({deviceTime:O}) " + $"Server Synced (Time Travel applied if set) time: ({serverTime:O}" + " - " + Implementation.GetType().Name + ")";
                }
            }
        }

        /// <summary>
        /// Returns true if the implementation is set AND the implementation has synced with server
        /// </summary>
        public static bool HasSyncedWithServer { get { return TimeProviderInUse.HasSyncedWithServer; } }
    }
}
