/*
 * These xunit tests check the static DateTimeProvider facade. It falls back to the device clock
 * until a synced provider is set, and answers from the most recent one after that. An offset
 * shifts the environment default. ImplementationUpdated fires once for each assignment. The log
 * string and each provider's JSON ToString are checked too. Because the state is static and
 * shared, the constructor clears it before every test.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using TimeProvider.source;
using Xunit;

namespace TimeProvider.tests
{
    /// <summary>
    /// DateTimeProvider is static, so every test lives in this one class: xunit runs them one at a
    /// time, and each starts with no implementation and no offset.
    /// </summary>
    public class DateTimeProviderTests
    {
        /// <summary>
        /// Server and Travelled are distinct fixed UTC instants, so an assertion can tell which of
        /// them a reading came from.
        /// </summary>
        private static readonly DateTime Server = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        private static readonly DateTime Travelled = new DateTime(2021, 6, 7, 8, 9, 10, DateTimeKind.Utc);

        /// <summary>
        /// xunit creates a new instance for each test, so this reset runs before every test and no
        /// implementation or offset carries over.
        /// </summary>
        public DateTimeProviderTests()
        {
            DateTimeProvider.Implementation = null;
            DateTimeProvider.EnvironmentTimeOffsetSeconds = null;
        }

        /// <summary>
        /// The reading is bracketed by two clock reads. The check passes for any value taken
        /// between them, without pinning the exact time.
        /// </summary>
        private static void AssertReadsDeviceClock(Func<DateTime> read)
        {
            var before = DateTime.UtcNow;
            var value = read();
            Assert.InRange(value, before, DateTime.UtcNow);
        }

        [Fact]
        public void AnswersWithDeviceClockUntilSynced()
        {
            // Both a null implementation and an unsynced provider are expected to fall back to the
            // device clock.
            foreach (var provider in new[] { null, new CustomTimeProvider(Server, Travelled, false) })
            {
                DateTimeProvider.Implementation = provider;
                Assert.False(DateTimeProvider.HasSyncedWithServer);
                AssertReadsDeviceClock(() => DateTimeProvider.UtcNowServerTime);
                AssertReadsDeviceClock(() => DateTimeProvider.UtcNowTimeTraveled);
            }
        }

        [Fact]
        public void AnswersWithTheLatestSyncedSnapshot()
        {
            // The two assignments use swapped values, so only the second one can satisfy the
            // assertions.
            DateTimeProvider.Implementation = new CustomTimeProvider(Travelled, Server, true);
            DateTimeProvider.Implementation = new CustomTimeProvider(Server, Travelled, true);
            Assert.True(DateTimeProvider.HasSyncedWithServer);
            Assert.Equal(Server, DateTimeProvider.UtcNowServerTime);
            Assert.Equal(Travelled, DateTimeProvider.UtcNowTimeTraveled);
        }

        [Fact]
        public void EnvironmentDefaultShiftsServerTimeByOffset()
        {
            DateTimeProvider.Implementation = new CustomTimeProvider(Server, Travelled, true);
            Assert.Equal(Server, DateTimeProvider.UtcNowEnvironmentDefault);
            // An offset of -3600 seconds shifts 03:04:05 back to 02:04:05.
            DateTimeProvider.EnvironmentTimeOffsetSeconds = -3600;
            Assert.Equal(Server.AddHours(-1), DateTimeProvider.UtcNowEnvironmentDefault);
        }

        [Fact]
        public void ImplementationUpdatedFiresOnEveryAssignment()
        {
            var senders = new List<object>();
            EventHandler handler = (sender, args) => senders.Add(sender);
            DateTimeProvider.ImplementationUpdated += handler;
            try
            {
                var provider = new CustomTimeProvider(Server, Travelled, true);
                DateTimeProvider.Implementation = provider;
                // The same provider is assigned twice. The expected count of 5 means three
                // implementation assignments plus two offset assignments, and the null ones count
                // too.
                DateTimeProvider.Implementation = provider;
                DateTimeProvider.Implementation = null;
                DateTimeProvider.EnvironmentTimeOffsetSeconds = 60;
                DateTimeProvider.EnvironmentTimeOffsetSeconds = null;
            }
            finally
            {
                // Removing the handler in finally stops it from collecting events in later tests,
                // even when an assignment throws.
                DateTimeProvider.ImplementationUpdated -= handler;
            }
            Assert.Equal(5, senders.Count);
            // The sender is expected to be the Type object of the static class, not an instance.
            Assert.All(senders, sender => Assert.Equal(typeof(DateTimeProvider), sender));
        }

        [Fact]
        public void LocalNowTimeForLogsDescribesSyncState()
        {
            var notSynced = DateTimeProvider.LocalNowTimeForLogs;
            Assert.StartsWith("Device time: (", notSynced);
            Assert.EndsWith("). The server time sync has not happened yet.", notSynced);

            // A travelled time 3 seconds ahead of or behind the device clock falls inside the
            // 5-second window, so only the travelled time is shown, in local form.
            foreach (var seconds in new[] { 3, -3 })
            {
                var travelled = DateTime.UtcNow.AddSeconds(seconds);
                DateTimeProvider.Implementation = new CustomTimeProvider(Server, travelled, true);
                Assert.Equal($"Device and Server Synced (Time Travel applied if set) times are within (5) seconds: ({travelled.ToLocalTime():O} - CustomTimeProvider)", DateTimeProvider.LocalNowTimeForLogs);
            }

            // The server time is now, but the travelled time lies far from the device clock. The
            // two-time message is still expected, which shows that the travelled time decides
            // which form is used.
            DateTimeProvider.Implementation = new CustomTimeProvider(DateTime.UtcNow, Travelled, true);
            var farOff = DateTimeProvider.LocalNowTimeForLogs;
            Assert.StartsWith("Device time: (", farOff);
            Assert.EndsWith($") Server Synced (Time Travel applied if set) time: ({Travelled.ToLocalTime():O} - CustomTimeProvider)", farOff);
        }

        [Fact]
        public void DeviceTimeIgnoresSyncedProvider()
        {
            DateTimeProvider.Implementation = new CustomTimeProvider(Server, Travelled, true);
            AssertReadsDeviceClock(() => DateTimeProvider.UtcNowDeviceTime);
        }

        [Fact]
        public void ToStringIsJsonOfTheProvidersValues()
        {
            var custom = JObject.Parse(new CustomTimeProvider(Server, Travelled, true).ToString());
            Assert.Equal(Server, (DateTime)custom["UtcNowServerTime"]);
            Assert.Equal(Travelled, (DateTime)custom["UtcNowTimeTraveled"]);
            Assert.True((bool)custom["HasSyncedWithServer"]);

            // The default provider is expected to report the current device time for both values
            // and to report that it is not synced.
            var before = DateTime.UtcNow;
            var device = JObject.Parse(new DefaultTimeProvider().ToString());
            var after = DateTime.UtcNow;
            Assert.InRange((DateTime)device["UtcNowServerTime"], before, after);
            Assert.InRange((DateTime)device["UtcNowTimeTraveled"], before, after);
            Assert.False((bool)device["HasSyncedWithServer"]);
        }
    }
}
