/*
 * Fallback provider that reads the device clock on every access for both the server and
 * time-traveled values, and always reports that no server sync has happened.
 */
using System;
using Newtonsoft.Json;

namespace TimeProvider.source
{
    public class DefaultTimeProvider : ITimeProvider
    {
        public DateTime UtcNowServerTime
        {
            get
            {
                return DateTime.UtcNow;
            }
        }

        public DateTime UtcNowTimeTraveled
        {
            get
            {
                return DateTime.UtcNow;
            }
        }
        public bool HasSyncedWithServer { get { return false; } }
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
