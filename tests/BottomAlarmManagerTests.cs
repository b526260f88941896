/*
 * Tests the bottom alarm manager in its sonar and echosounder setups, each test on its own Host.
 * Profile or channel lists are published on the server, data is pushed through host.Profiles or
 * host.Processing, and the manager's parameters are then read back. In the asserts, the last-ping
 * status is a ';'-joined list of entries of five ':'-separated fields, or " :" followed by one
 * number when nothing alarms. For sonar, the fields run id, ping, range, depth and point index.
 */
using System.Linq;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.Stubs;
using Xunit;

// MsgLog is process-wide and each Host points it at its own logger.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lornevia.Tests
{
    public class BottomAlarmManagerTests
    {
        private const string Manager = "local/BottomAlarmManager/";

        /// <summary>
        /// A cast in C# that fails throws InvalidCastException, so T must match the parameter's own
        /// type: int for state and Debug, double for limits, string for lists.
        /// </summary>
        internal static T Value<T>(ParameterProviderComponent component, string name)
        {
            return ((ProviderParameter<T>)component.GetParameter(name)).Value;
        }

        private static string Status(Host host)
        {
            return Value<string>(host.Manager, "BottomProfilesAlarmStatusLastPing");
        }

        /// <summary>
        /// Operation is started after ES38 is published, because the first echosounder test shows
        /// that the channel is subscribed only once operation starts.
        /// </summary>
        private static Host Echosounder()
        {
            Host host = new Host("Echosounder");
            host.Server.Publish(ParameterServer.ChannelsPath, new[] { "ES38" });
            host.Operation.StartOperation();
            return host;
        }

        [Fact]
        public void SonarProfileListOpensAndClosesSubscriptions()
        {
            Host host = new Host("Sonar");
            host.Server.Publish(ParameterServer.ProfilesPath, new[] { "PV1", "PV2" });
            Assert.Equal("PV1;PV2", Value<string>(host.Manager, "Profiles"));

            host.Server.Publish(ParameterServer.ProfilesPath, new[] { "PV2", "PV3" });
            // Replacing the list closes the PV1 subscription and opens PV3. Both sides are sorted
            // because the order is not fixed.
            Assert.Equal(new[] { "PV2", "PV3" }, host.Profiles.Subscribed.OrderBy(p => p));
            Assert.Equal(new[] { "PV2", "PV3" }, Value<string>(host.Manager, "Profiles").Split(';').OrderBy(p => p));
        }

        [Fact]
        public void SonarProfileInsideBothLimitsAlarms()
        {
            Host host = new Host("Sonar");
            host.Server.Publish(ParameterServer.ProfilesPath, new[] { "PV1", "PV2" });
            host.Profiles.Send(5, "PV1", 30, 40, 5);
            Assert.Equal("PV1:5:50.0:5.0:0", Status(host));
            // This PV2 fan has two points. The first, at range 200, gives no alarm; the second, at
            // 30,40 and depth 9.9, gives range 50.0, and the trailing 1 is its point index. The
            // PV2 entry is added next to PV1's entry because both come from ping 5.
            host.Profiles.Send(5, "PV2", 200, 0, 5, 30, 40, 9.9);
            Assert.Equal("PV1:5:50.0:5.0:0;PV2:5:50.0:9.9:1", Status(host));
            // A new ping replaces the entries; depth 20 at ping 6 leaves only " :6".
            host.Profiles.Send(6, "PV1", 30, 40, 20);
            Assert.Equal(" :6", Status(host));
        }

        [Fact]
        public void SonarLimitsAreStrictAndAFanCountsOncePerPing()
        {
            Host host = new Host("Sonar");
            host.Server.Publish(ParameterServer.ProfilesPath, new[] { "PV1" });
            // The test name says the limits are strict: range 100 (60,80) at depth 5 and depth 10
            // at range 50 both stay silent.
            host.Profiles.Send(1, "PV1", 60, 80, 5, 30, 40, 10);
            Assert.Equal(" :1", Status(host));
            host.Profiles.Send(2, "PV1", 30, 40, 20);
            // This second reading for ping 2 would alarm, but the test expects it to be ignored,
            // because a fan counts only once per ping.
            host.Profiles.Send(2, "PV1", 30, 40, 5);
            Assert.Equal(" :2", Status(host));
        }

        [Fact]
        public void EchosounderAlarmsOnTheThirdCountedReading()
        {
            Host host = new Host("Echosounder");
            host.Server.Publish(ParameterServer.ChannelsPath, new[] { "ES38" });
            Assert.Empty(host.Processing.Subscribed);
            host.Operation.StartOperation();
            Assert.Equal(new[] { "ES38" }, host.Processing.Subscribed);

            // Six readings at 5.0 must all leave " :0"; only the seventh alarms.
            for (ulong time = 1; time <= 6; time++)
            {
                host.Processing.Send("ES38", time, 5.0);
                Assert.Equal(" :0", Status(host));
            }
            host.Processing.Send("ES38", 7, 5.0);
            Assert.Equal("ES38:7:0:5.0:0", Status(host));

            // Terminating operation must close the channel subscription again.
            host.Operation.TerminateOperation();
            Assert.Empty(host.Processing.Subscribed);
        }

        [Fact]
        public void EchosounderShallowLimitCountsDeepLimitDoesNotAndAClearReadingResets()
        {
            Host host = Echosounder();
            for (ulong time = 1; time <= 4; time++)
                host.Processing.Send("ES38", time, 5.0);
            // Trace: readings 1–4 at 5.0 and 5 at 10.0 count; 6 at 1000.5 neither counts nor
            // resets; 7 at 10.0 alarms.
            host.Processing.Send("ES38", 5, 10.0);
            host.Processing.Send("ES38", 6, 1000.5);
            host.Processing.Send("ES38", 7, 10.0);
            Assert.Equal("ES38:7:0:10.0:0", Status(host));

            // 1000.0 resets the count, so 9 and 10 stay silent and only 11 alarms again.
            host.Processing.Send("ES38", 8, 1000.0);
            host.Processing.Send("ES38", 9, 5.0);
            host.Processing.Send("ES38", 10, 5.0);
            Assert.Equal(" :0", Status(host));
            host.Processing.Send("ES38", 11, 5.0);
            Assert.Equal("ES38:11:0:5.0:0", Status(host));
        }

        [Fact]
        public void LimitsSetByTheOperatorApplyToTheDataThatFollow()
        {
            Host host = new Host("Sonar");
            host.Server.Publish(ParameterServer.ProfilesPath, new[] { "PV1" });
            // A return of 0 means the write was accepted. With the horizontal limit at 40, the
            // point at range 50 no longer alarms.
            Assert.Equal(0, host.Server.SetValue(Manager + "HorizontalAlarmLimit", 40.0));
            host.Profiles.Send(1, "PV1", 30, 40, 5);
            Assert.Equal(" :1", Status(host));

            host.Server.SetValue(Manager + "Debug", 1);
            // As on the client, Debug on the manager reads back as 0 after being written.
            Assert.Equal(0, Value<int>(host.Manager, "Debug"));
        }

        [Fact]
        public void EchosounderLimitOutsideItsRangeIsRefused()
        {
            Host host = Echosounder();
            // 1000.5 is refused with a nonzero result and the limit stays at 10.0, while 1000.0 is
            // accepted, so 1000.0 is an allowed value.
            Assert.NotEqual(0, host.Server.SetValue(Manager + "VerticalAlarmLimit", 1000.5));
            Assert.Equal(10.0, Value<double>(host.Manager, "VerticalAlarmLimit"));
            Assert.Equal(0, host.Server.SetValue(Manager + "VerticalAlarmLimit", 1000.0));
            Assert.Equal(1000.0, Value<double>(host.Manager, "VerticalAlarmLimit"));
        }

        [Fact]
        public void SavedLimitsAreLoadedByANewManager()
        {
            Host host = new Host("Sonar");
            host.Server.SetValue(Manager + "HorizontalAlarmLimit", 40.0);
            host.Server.SetValue(Manager + "VerticalAlarmLimit", 3.0);
            ParameterStorage storage = new ParameterStorage();
            int result;
            host.Manager.SaveState_r(storage, 0, null, out result);

            Host other = new Host("Sonar");
            // A new Host starts with its own manager, so the 40.0 and 3.0 read back can only come
            // from the loaded storage.
            other.Manager.LoadState_r(storage, 0, null, out result);
            Assert.Equal(40.0, Value<double>(other.Manager, "HorizontalAlarmLimit"));
            Assert.Equal(3.0, Value<double>(other.Manager, "VerticalAlarmLimit"));
        }
    }
}
