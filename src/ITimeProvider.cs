/*
 * Contract for a source of server time, time-traveled time and sync state.
 */
using System;

namespace TimeProvider.source
{
    public interface ITimeProvider
    {
        DateTime UtcNowServerTime { get; }
        DateTime UtcNowTimeTraveled { get; }
        bool HasSyncedWithServer { get; }
    }
}
