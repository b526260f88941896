/*
 * Tests the bottom alarm client by building a Host and driving it from outside. Profile data goes
 * in through host.Profiles and operator writes go in through host.Server.SetValue. The results are
 * read back from the client's provider parameters and from the logger's messages. Each test builds
 * its own Host, so the tests share no state. Value<T> comes from BottomAlarmManagerTests through
 * the using static directive.
 */
using System.Linq;
using Lornevia.Stubs;
using Lornevia.TargetsAndMarkers.BottomAlarmManager;
using Xunit;
using static Lornevia.Tests.BottomAlarmManagerTests;

namespace Lornevia.Tests
{
    public class BottomAlarmClientTests
    {
        /// <summary>
        /// Path prefix for the client's parameters; the operator writes in these tests go through
        /// the server under this prefix.
        /// </summary>
        private const string Client = "local/BottomAlarmClient/";

        /// <summary>
        /// Publishes the given profile ids at ParameterServer.ProfilesPath before returning, so
        /// every test starts with that profile list already in place.
        /// </summary>
        private static Host Sonar(params string[] profiles)
        {
            Host host = new Host("Sonar");
            host.Server.Publish(ParameterServer.ProfilesPath, profiles);
            return host;
        }

        /// <summary>
        /// The asserts below expect 0 after the operator disables the system, 1 while it is active
        /// with no alarm, and 2 during an alarm.
        /// </summary>
        private static int State(Host host)
        {
            return Value<int>(host.Client, "BottomAlarmState");
        }

        /// <summary>
        /// Splits the ';'-separated "id:flag" entries and sorts them, so the asserts do not depend
        /// on the order the client writes them; "PV2:1;PV1:1" becomes ["PV1:1", "PV2:1"].
        /// </summary>
        private static string[] Activation(Host host)
        {
            return Value<string>(host.Client, "BottomProfileAlarmActivation").Split(';').OrderBy(p => p).ToArray();
        }

        [Fact]
        public void ProfileActivationFollowsTheManagersProfilesAndTheOperator()
        {
            // Every newly published profile starts with its flag at 1.
            Host host = Sonar("PV1", "PV2");
            Assert.Equal(new[] { "PV1:1", "PV2:1" }, Activation(host));

            // With PV2 switched off, a PV2 reading that alarms elsewhere (point 30,40 at depth 5)
            // must leave the state at 1 and log nothing.
            host.Server.SetValue(Client + "BottomProfileAlarmActivation", "PV1:1;PV2:0");
            host.Profiles.Send(1, "PV2", 30, 40, 5);
            Assert.Equal(1, State(host));
            Assert.Empty(host.Logger.Messages);

            // Renaming PV1 to PV1-1 gives the new id a flag of 1, while PV2 keeps the 0 the
            // operator set, because it is still in the list.
            host.Server.Publish(ParameterServer.ProfilesPath, new[] { "PV1-1", "PV2" });
            Assert.Equal(new[] { "PV1-1:1", "PV2:0" }, Activation(host));
        }

        [Fact]
        public void AlarmIsRaisedLoggedOnceReissuedAndAcknowledged()
        {
            Host host = Sonar("PV1");
            // The expected range of 50.0 in the message matches sqrt(30² + 40²) for the point
            // 30,40.
            host.Profiles.Send(5, "PV1", 30, 40, 5);
            Assert.Equal(2, State(host));
            Assert.Equal("PV1:0:5", Value<string>(host.Client, "BottomProfilesCausingAlarm"));
            StatusMessage first = Assert.Single(host.Logger.Messages);
            Assert.Equal("Bottom Alarm: Range: 50.0m, Depth: 5.0m, Source: PV1, PingNo: 5", first.MessageText);

            // The test expects the reading at 6.5 to log nothing new. The reading at 7.5
            // acknowledges the first message and logs a second one with the new depth and ping.
            host.Profiles.Send(6, "PV1", 30, 40, 6.5);
            Assert.Single(host.Logger.Messages);
            host.Profiles.Send(7, "PV1", 30, 40, 7.5);
            Assert.True(first.Acknowledged);
            Assert.Equal("Bottom Alarm: Range: 50.0m, Depth: 7.5m, Source: PV1, PingNo: 7", host.Logger.Messages[1].MessageText);

            // Depth 20 clears the alarm: the state drops back to 1 and the open message is
            // acknowledged.
            host.Profiles.Send(8, "PV1", 30, 40, 20);
            Assert.Equal(1, State(host));
            Assert.True(host.Logger.Messages[1].Acknowledged);
        }

        [Fact]
        public void OperatorDisablesAcknowledgesActivatesAndDebugs()
        {
            Host host = Sonar("PV1");
            host.Profiles.Send(5, "PV1", 30, 40, 5);
            // Turning message sound off acts as an acknowledgement: it logs its own notice and
            // every message ends up acknowledged.
            host.Server.SetValue(Client + "EnableMessageSound", false);
            Assert.Equal("Bottom Alarm system alarm acknowledged", host.Logger.Messages.Last().MessageText);
            Assert.All(host.Logger.Messages, m => Assert.True(m.Acknowledged));

            // Disabling logs a notice and empties the list of causing profiles. After that, even a
            // depth of 2 leaves the state at 0.
            host.Server.SetValue(Client + "BottomAlarmState", 0);
            Assert.Equal("Bottom Alarm system disabled", host.Logger.Messages.Last().MessageText);
            Assert.Equal("", Value<string>(host.Client, "BottomProfilesCausingAlarm"));
            Assert.All(host.Logger.Messages, m => Assert.True(m.Acknowledged));
            host.Profiles.Send(6, "PV1", 30, 40, 2);
            Assert.Equal(0, State(host));

            host.Server.SetValue(Client + "BottomAlarmState", 1);
            Assert.Equal("Bottom Alarm system activated", host.Logger.Messages.Last().MessageText);

            // Debug acts as a one-shot trigger: writing 1 forces state 2 with the cause "PH1-V",
            // and the parameter reads back as 0 afterwards.
            host.Server.SetValue(Client + "Debug", 1);
            Assert.Equal(2, State(host));
            Assert.Equal("PH1-V", Value<string>(host.Client, "BottomProfilesCausingAlarm"));
            Assert.Equal(0, Value<int>(host.Client, "Debug"));
        }

        [Fact]
        public void SavedAlarmStateIsLoadedAndASavedAlarmLoadsAsOff()
        {
            Host host = new Host("Sonar");
            Host other = new Host("Sonar");
            ParameterStorage storage = new ParameterStorage();
            int result;
            host.Server.SetValue(Client + "BottomAlarmState", 0);
            // Both saves write to the same storage, so the second save replaces the values the
            // first one wrote.
            host.Client.SaveState_r(storage, 0, null, out result);
            other.Client.LoadState_r(storage, 0, null, out result);
            Assert.Equal(0, State(other));

            host.Server.SetValue(Client + "Debug", 1);
            // The state is saved while the debug alarm holds it at 2, but it loads as 1.
            host.Client.SaveState_r(storage, 0, null, out result);
            other.Client.LoadState_r(storage, 0, null, out result);
            Assert.Equal(1, State(other));
        }

        [Fact]
        public void ClientFollowsTheActiveDataSource()
        {
            Host host = Sonar("PV1");
            BottomProfileManager remoteProfiles = new BottomProfileManager();
            BottomAlarmManager remote = new BottomAlarmManager();
            host.Server.Register("remote", "BottomAlarmManager", remote);
            // The remote manager is registered on the same server as the local one, but it gets
            // its profile data from its own BottomProfileManager.
            remote.AcquireServices(new Integrator(host.Server, remoteProfiles, new OptionsManager("Sonar")));
            host.Server.Publish(ParameterServer.ProfilesPath, new[] { "PV1" });

            // Once "remote" is the active source, no subscription under the local manager's path
            // may stay open. Readings from the local profiles then leave the state alone, and
            // readings from the remote profiles raise it.
            host.DataSources.SetActiveSource("remote");
            Assert.DoesNotContain(host.Server.OpenSubscriptions, p => p.StartsWith("local/BottomAlarmManager/"));
            host.Profiles.Send(1, "PV1", 30, 40, 5);
            Assert.Equal(1, State(host));
            remoteProfiles.Send(2, "PV1", 30, 40, 5);
            Assert.Equal(2, State(host));

            // Even with an unknown source active, the operator's acknowledgement still reaches
            // every logged message.
            host.DataSources.SetActiveSource("nowhere");
            host.Server.SetValue(Client + "EnableMessageSound", false);
            Assert.All(host.Logger.Messages, m => Assert.True(m.Acknowledged));

            // After Stop, switching back to "local" must open no subscription under either
            // manager.
            host.Client.Stop();
            host.DataSources.SetActiveSource("local");
            Assert.DoesNotContain(host.Server.OpenSubscriptions, p => p.Contains("/BottomAlarmManager/"));
        }
    }
}
