using BRARETIA.SmartConnector.EcowattApiExtension;
using EcowattApi;
using Ews.Common;
using Mongoose.Common;
using Mongoose.Ews.Server.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace EcowattApiExtension.Tests
{
    public class EcowattMonitorExtensionTests
    {
        private const string SecretKey = "dGEblK1ngNccjkZ2zQGejY5wESLcLFU=";
        private const string ApiHost = "localhost:18480";
        private static readonly TimeSpan Offset = TimeSpan.FromHours(1);
        /// <summary>
        /// Taken once, when the class loads, in the same +01:00 offset that Jour writes into the
        /// signals, so the dates the tests expect line up with the signals' days.
        /// </summary>
        private static readonly DateTime Today = (DateTime.UtcNow + Offset).Date;
        /// <summary>
        /// Started on first use of the class and kept for the whole run. Its wildcard prefix also
        /// answers requests relayed to it as a proxy, which the proxy test needs.
        /// </summary>
        private static readonly EcowattApiServer Api = new EcowattApiServer("http://*:18480/", SecretKey, Signals(), TimeSpan.FromHours(1));

        static EcowattMonitorExtensionTests()
        {
            EwsServerDataAdapter.ServiceHostType = typeof(EcowattEwsServiceHost);
        }

        [Fact]
        public void RunWritesTheSignalsAndALaterRunUpdatesTheSameItems()
        {
            // Two runs use the same server name, so the second must find and update the first
            // run's items, or the count and history checks below fail.
            Run("Monitor", 18471, Options(ApiHost));
            Run("Monitor", 18471, Options(ApiHost));

            var adapter = Server("Monitor");
            Assert.Equal(new[] { "Ecowatt Hourly Level", "Ecowatt Daily Level D", "Ecowatt Daily Level D1", "Ecowatt Daily Level D2", "Ecowatt Daily Level D3" },
                adapter.ContainerItems.Where(x => x.Parent?.AlternateId == "ConsumptionData").Select(x => x.Name));
            Assert.Equal(15, adapter.ValueItems.Count());
            Assert.Equal(Jour(1), Value(adapter, "Ecowatt Daily Level D1/Jour"));
            // One history item holding two samples of 3 shows that each run wrote D1's level once,
            // to the same value item.
            Assert.Equal(new object[] { 3, 3 }, adapter.HistoryItems.Single(x => x.AlternateId == "Ecowatt Daily Level D1/DValue histItem").Samples);

            // The current hour in the signals' offset, and its level.
            var pas = (int)Value(adapter, "EcowattHourlyLevel/Pas");
            var recorded = DateTime.ParseExact((string)Value(adapter, "EcowattHourlyLevel/LastRecordedDateTime"), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            Assert.Equal(recorded.Hour, pas);
            // The run has just happened, so its stamp must lie within the last minute on the
            // offset's clock.
            Assert.InRange(recorded, DateTime.UtcNow + Offset - TimeSpan.FromMinutes(1), DateTime.UtcNow + Offset);
            // Today's hourly levels alternate: for hour 14 HValue is 2, and for hour 15 it is 3.
            Assert.Equal(HourLevel(pas), Value(adapter, "EcowattHourlyLevel/HValue"));
        }

        [Fact]
        public void LevelsTwoAndThreeGetAlarmItemsThatALaterRunActivates()
        {
            Run("Alarms", 18472, Options(ApiHost));
            var adapter = Server("Alarms");
            // Only levels 2 and 3 get alarm items. That means the hourly item (today's hours are
            // always 2 or 3), D1 at 3 and D2 at 2; D and D3 at level 1 get none. The order is the
            // order in which they were added.
            Assert.Equal(new[] { "EcowattHourlyLevel - Alarm", "Ecowatt Daily Level D1 - Alarm", "Ecowatt Daily Level D2 - Alarm" }, adapter.AlarmItems.Select(x => x.AlternateId));
            // A first run only creates the alarm items, all left in state Normal.
            Assert.All(adapter.AlarmItems, x => Assert.Equal(EwsAlarmStateEnum.Normal, x.State));

            Run("Alarms", 18472, Options(ApiHost));
            Assert.All(adapter.AlarmItems, x => Assert.Equal(EwsAlarmStateEnum.Active, x.State));
            // ElementAt(2) is the D2 alarm, by the order checked above.
            Assert.StartsWith($"Ecowatt Daily Level D2 Alarm Activated for day {Jour(2)}, forecast value is 2", adapter.AlarmItems.ElementAt(2).Message);
        }

        [Fact]
        public async Task TokenIsReusedUntilTwoMinutesBeforeItExpires()
        {
            // A 122-second lifetime leaves two seconds before the two-minute margin is reached.
            // The immediate second check must keep the token, and the check after 2.1 seconds must
            // fetch a new one.
            using (new EcowattApiServer("http://*:18481/", SecretKey, "", TimeSpan.FromSeconds(122)))
            {
                var authHelper = new AuthHelper(Options("localhost:18481"), new HttpClient(), "http://localhost:18481/token/oauth");
                await authHelper.CheckTokenValidity();
                var token = authHelper.GetTokenData().AccessToken;
                await authHelper.CheckTokenValidity();
                Assert.Equal(token, authHelper.GetTokenData().AccessToken);

                await Task.Delay(2100);
                await authHelper.CheckTokenValidity();
                Assert.NotEqual(token, authHelper.GetTokenData().AccessToken);
            }
        }

        [Fact]
        public void UseProxySendsTheApiCallsThroughTheProxy()
        {
            var options = Options("ecowatt.invalid");
            options.UseProxy = true;
            options.ProxyAddress = "http://localhost";
            options.Port = "18480";
            Run("Proxy", 18473, options);
            Assert.Equal(3, Value(Server("Proxy"), "Ecowatt Daily Level D1/DValue"));
        }

        [Theory]
        [InlineData(18474, "d3Jvbmc6a2V5", "http://" + ApiHost + "/token/oauth")]
        [InlineData(18475, SecretKey, "")]
        public void NoTokenWritesNoValues(int ewsPort, string secretKey, string authUrl)
        {
            var options = Options(ApiHost);
            options.SecretKey = secretKey;
            options.EcowattApiAuthUrl = authUrl;
            Assert.Empty(Run("No token " + ewsPort, ewsPort, options));
            Assert.Empty(Server("No token " + ewsPort).ValueItems);
        }

        [Fact]
        public void AnEmptyRequiredEwsSettingGivesPromptsAndRunsNothing()
        {
            // The empty username fails the processor's validation, so Execute returns one prompt
            // without running. No EWS server is registered, so Server throws.
            var prompt = Assert.Single(Run("No user", 18476, Options(ApiHost), ""));
            Assert.Equal(PromptSeverity.MayNotContinue, prompt.Severity);
            Assert.Throws<ApplicationException>(() => Server("No user"));
        }

        // Today at level 1, D1 at 3, D2 at 2, D3 at 1.
        private static string Signals()
        {
            // Day index 0 to 3 is paired with levels 1, 3, 2 and 1. Only today's 24 hourly values
            // follow HourLevel; the other days repeat their daily level in every hour.
            var signals = new[] { 1, 3, 2, 1 }.Select((level, day) => new Signal
            {
                Jour = Jour(day),
                Dvalue = level,
                Message = "Level " + level,
                Values = Enumerable.Range(0, 24).Select(hour => new Value { Pas = hour, Hvalue = day == 0 ? HourLevel(hour) : level }).ToList()
            });
            return JsonConvert.SerializeObject(new SignalsList { Signals = signals.ToList() });
        }

        private static int HourLevel(int hour)
        {
            // Even hours give 2 and odd hours give 3: hour 0 is 2, and hour 23 is 3.
            return 2 + hour % 2;
        }

        private static string Jour(int day)
        {
            // Jour(0) is today in the offset, followed by midnight and +01:00. The signals carry
            // this form, and the Jour value items are compared against it.
            return Today.AddDays(day).ToString("yyyy-MM-dd") + "T00:00:00+01:00";
        }

        private static EcowattApiConfigOptions Options(string host)
        {
            return new EcowattApiConfigOptions
            {
                EcowattApiAuthUrl = $"http://{host}/token/oauth",
                EcowattApiSignalUrl = $"http://{host}/open_api/ecowatt/v4/signals",
                SecretKey = SecretKey
            };
        }

        /// <summary>
        /// The username defaults to admin. One test passes an empty one to make validation fail.
        /// </summary>
        private static List<Prompt> Run(string serverName, int ewsPort, EcowattApiConfigOptions options, string username = "admin")
        {
            using (var processor = new EcowattMonitorExtension())
            {
                processor.EcowattEwsServer = new EwsServerModel
                {
                    EwsAddress = $"http://localhost:{ewsPort}/EcoStruxure/DataExchange",
                    ServerName = serverName,
                    Username = username,
                    Password = "admin"
                };
                processor.EcowattApiConfigOptions = options;
                // ToList inside the using makes the returned sequence be enumerated before the
                // processor is disposed.
                return processor.Execute().ToList();
            }
        }

        private static EwsServerDataAdapter Server(string name)
        {
            // ConnectExisting throws ApplicationException for a name that no run registered.
            return EwsServerDataAdapter.ConnectExisting(name, "admin", "admin");
        }

        private static object Value(EwsServerDataAdapter adapter, string altId)
        {
            // Single throws when there is no item with that alternate id, or more than one, so a
            // missing value fails the test at this point.
            return adapter.ValueItems.Single(x => x.AlternateId == altId).Value;
        }
    }
}
