/*
 * Reads optional command-line arguments as a server time, a travelled time and an offset in
 * seconds, installs a synced CustomTimeProvider built from them as DateTimeProvider's
 * implementation, then prints every reading DateTimeProvider offers.
 */
using System;
using System.Globalization;
using TimeProvider.source;

namespace TimeProvider.example
{
    /// <summary>
    /// Usage: dotnet run --project example -- [serverTimeUtc] [travelledTimeUtc] [offsetSeconds]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The handler is subscribed before any assignment so that setting the offset and the
            // implementation below can each be reported.
            DateTimeProvider.ImplementationUpdated += (sender, eventArgs) => Console.WriteLine("ImplementationUpdated fired");
            CustomTimeProvider provider = null;
            if (args.Length > 0)
            {
                var server = ParseUtc(args[0]);
                // With only one argument, the travelled time equals the server time.
                var travelled = args.Length > 1 ? ParseUtc(args[1]) : server;
                if (args.Length > 2)
                {
                    // The offset is set before the provider is assigned, and long.Parse throws
                    // FormatException on text that is not an integer.
                    DateTimeProvider.EnvironmentTimeOffsetSeconds = long.Parse(args[2], CultureInfo.InvariantCulture);
                }
                provider = new CustomTimeProvider(server, travelled, true);
                DateTimeProvider.Implementation = provider;
            }
            Console.WriteLine($"HasSyncedWithServer: {DateTimeProvider.HasSyncedWithServer}");
            Console.WriteLine($"UtcNowServerTime: {DateTimeProvider.UtcNowServerTime:O}");
            Console.WriteLine($"UtcNowTimeTraveled: {DateTimeProvider.UtcNowTimeTraveled:O}");
            Console.WriteLine($"UtcNowEnvironmentDefault: {DateTimeProvider.UtcNowEnvironmentDefault:O}");
            Console.WriteLine($"UtcNowDeviceTime: {DateTimeProvider.UtcNowDeviceTime:O}");
            Console.WriteLine($"LocalNowTimeForLogs: {DateTimeProvider.LocalNowTimeForLogs}");
            if (provider != null)
            {
                Console.WriteLine($"Provider: {provider}");
            }
        }

        private static DateTime ParseUtc(string text)
        {
            // AssumeUniversal reads text without a zone as UTC, and AdjustToUniversal converts
            // text with one. For example, "2020-01-02T05:04:05+02:00" becomes 03:04:05 UTC.
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
