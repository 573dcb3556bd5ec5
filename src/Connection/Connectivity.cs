/*
 * Static helpers that test reachability and read the current time from one host chosen by
 * TimeHost, which is always a loopback address. The DNS, TCP and ping checks return true or false
 * and swallow most failures. The time readers take a date either from a TCP daytime reply on port
 * 13 or from the Date header of an HTTP response, and IsWithinTimeRange compares that time with a
 * window. PlatformConnectivity asks the Steam manager instead. The non-async methods block the
 * calling thread, while the Async ones await.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using MyBox;
using UnityEngine;


namespace SelviNia.Connection
{
    public class Connectivity
    {
        /// <summary>
        /// Setting SELVINIA_TIME_HOST ("host" or "host:port") points every check at this machine, where a
        /// local HTTP listener answers; unset, or naming another machine, it is "localhost". No check
        /// reaches outside this machine.
        /// </summary>
        private static string TimeHost
        {
            get
            {
                string host = Environment.GetEnvironmentVariable("SELVINIA_TIME_HOST")?.Trim();
                return !string.IsNullOrEmpty(host) && Uri.TryCreate("http://" + host, UriKind.Absolute, out Uri uri) && uri.IsLoopback ? host : "localhost";
            }
        }
        private static string TimeHostName => new Uri("http://" + TimeHost).DnsSafeHost;

        public static bool DnsTestGoogle()
        {
            try
            {
                // Success means only that the name resolved; no connection is made.
                Dns.GetHostEntry(TimeHostName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks for internet connection. Blocks the calling thread.
        /// </summary>
        public static bool CheckForInternetConnection(string url = null)
        {
            try
            {
                // With no url given, this resolves the time host's name; a given value is passed
                // on unchanged, so it must be a host name or address rather than a full URL.
                url = GetLocalizedUrl(url);
                Dns.GetHostEntry(url);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks for internet connection. Async will probably take longer, but it will not block main thread.
        /// </summary>
        public static async Task<bool> CheckForInternetConnectionAsync(string url = null)
        {
            try
            {
                url = GetLocalizedUrl(url);
                await Dns.GetHostEntryAsync(url);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string GetLocalizedUrl(string url = null, bool full = false)
        {
            if (url == null)
            {
                var culture = CultureInfo.InstalledUICulture;
                if (culture != null)
                {
                    string language = culture.Name;

                    if (language.StartsWith("fa")) // Iran
                    {
                        url = full ? "http://" + TimeHost : TimeHostName;
                        return url;
                    }

                    if (language.StartsWith("zh")) // China
                    {
                        url = full ? "http://" + TimeHost : TimeHostName;
                        return url;
                    }

                }

                url = full ? "http://" + TimeHost : TimeHostName;
                return url;
            }

            return url;
        }

        /// <summary>
        /// Gives the same result as GetLocalizedUrl without reading the culture.
        /// </summary>
        private static string GetStandardUrl(string url = null, bool full = false)
        {
            if (url == null)
            {
                url = full ? "http://" + TimeHost : TimeHostName;
            }

            return url;
        }

        /// <summary>
        /// Not so good, since also blocks and it's not async
        /// </summary>
        public static bool TcpSocketTestGoogle()
        {
            try
            {
                // Opening and closing a connection to port 80 succeeds only if something listens
                // there; any failure returns false.
                using (var client = new TcpClient(TimeHostName, 80))
                    client.Close();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Blocks everything. DO NOT USE.
        /// </summary>
        public static bool PingTestGoogle()
        {
            var ping = new Ping();
            // Waits up to 1000 ms for a reply; a lookup or send error throws rather than returning
            // false.
            var reply = ping.Send(TimeHostName, 1000);

            if (reply.Status == IPStatus.Success)
            {
                return true;
            }

            return false;
        }

        public static async Task<bool> SendPingStackOverflow()
        {
            using (var ping = new Ping())
            {
                string hostName = TimeHostName;

                PingReply reply = await ping.SendPingAsync(hostName);
                Debug.Log($"Ping status for ({hostName}): {reply.Status}");

                if (reply != null && reply.Status == IPStatus.Success)
                {
                    Debug.Log($"Address: {reply.Address}");
                    Debug.Log($"Roundtrip time: {reply.RoundtripTime}");
                    Debug.Log($"Time to live: {reply.Options?.Ttl}");
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Blocks everything, not nec and not fully implemented. Do NOT USE.
        /// </summary>
        public static DateTime GetNistTimeTcp()
        {
            try
            {
                string response;
                using (var client = new TcpClient(TimeHostName, 13))
                using (var streamReader = new StreamReader(client.GetStream()))
                    response = streamReader.ReadToEnd();

                // Takes the 17 characters starting at index 7, which must match "yy-MM-dd
                // HH:mm:ss" exactly; a shorter reply throws and lands in the catch.
                var utcDateTimeString = response.Substring(7, 17);
                // AssumeUniversal reads the text as UTC and returns it converted to local time.
                var localDateTime =
                    DateTime.ParseExact(utcDateTimeString, "yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture.DateTimeFormat,
                        DateTimeStyles.AssumeUniversal);

                return localDateTime;
            }
            catch (Exception ex)
            {
                // Any failure falls back to the machine's own clock.
                return DateTime.Now;
            }
        }

        public static DateTime? GetNistTime()
        {
            try
            {
                // Only WebException is caught, so a missing or malformed Date header throws to the
                // caller.
                var request = WebRequest.Create(GetLocalizedUrl(null ,true));
                using (var response = request.GetResponse())
                {
                    return DateTime.ParseExact(response.Headers["date"],
                        "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                        CultureInfo.InvariantCulture.DateTimeFormat,
                        DateTimeStyles.AssumeUniversal);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        public static async Task<bool> IsWithinTimeRange(DateTime start, DateTime end)
        {
            DateTime? nistTimes = await GetNistTimeAsync();

            // Returns false when no time could be read.
            return nistTimes.HasValue && nistTimes.Value.InRangeInclusive(start, end);
        }

        public static async Task<DateTime?> GetNistTimeAsync()
        {
            try
            {
                var request = WebRequest.Create(GetLocalizedUrl(null,true));
                using (var response = await request.GetResponseAsync())
                {
                    return DateTime.ParseExact(response.Headers["date"],
                        "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                        CultureInfo.InvariantCulture.DateTimeFormat,
                        DateTimeStyles.AssumeUniversal);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
        
        public static bool PlatformConnectivity()
        {
            // True only when the Steam manager reports both a Steam build and a completed
            // initialization.
            if (Selvinia.Steamworks.SteamManager.IsSteamProject && Selvinia.Steamworks.SteamManager.Initialized)
            {
                return true;
            }

            return false;
        }
    }
}
