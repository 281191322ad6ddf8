/*
 * Holds a fixed snapshot of server time, time-traveled time and sync state from its constructor;
 * the values do not advance on later reads.
 */
using Newtonsoft.Json;
using System;

namespace TimeProvider.source
{
    public class CustomTimeProvider : ITimeProvider
    {      

        private DateTime _utcNow;
        private DateTime _utcNowTraveled;
        private bool _hasSyncedWithServer;
        public DateTime UtcNowServerTime { get => _utcNow; }
        public DateTime UtcNowTimeTraveled { get => _utcNowTraveled; }
        public bool HasSyncedWithServer { get => _hasSyncedWithServer; }
        public CustomTimeProvider(DateTime utcNow, DateTime utcTimeTraveled, bool hasSyncedWithServer)
        {
            _utcNow = utcNow;
            _utcNowTraveled = utcTimeTraveled;
            _hasSyncedWithServer = hasSyncedWithServer;
        }
        public override string ToString()
        {
            // Json.NET writes the three public read-only properties by default, not the private
            // fields behind them.
            return JsonConvert.SerializeObject(this);
        }
    }
}
