// Stand-in for the sonar system that loads the two plug-ins: builds its services, creates
// BottomAlarmManager and BottomAlarmClient, registers both under "local", hands them the services
// (manager first, since the client subscribes to the manager's parameters) and starts them.
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.TargetsAndMarkers.BottomAlarmManager;

namespace Lornevia.Stubs
{
    public class Host
    {
        public readonly ParameterServer Server = new ParameterServer();
        public readonly StatusMessageLogger Logger = new StatusMessageLogger();
        public readonly BottomProfileManager Profiles = new BottomProfileManager();
        public readonly ProcessingManager Processing = new ProcessingManager();
        public readonly SounderOperationControl Operation = new SounderOperationControl();
        public readonly DataSourceManager DataSources = new DataSourceManager();
        public readonly BottomAlarmManager Manager = new BottomAlarmManager();
        public readonly BottomAlarmClient Client = new BottomAlarmClient();

        public Host(string productGroupId)
        {
            Integrator integrator = new Integrator(Server, Logger, Profiles, Processing, Operation, DataSources, new OptionsManager(productGroupId));
            // MsgLog is process-wide: it logs to the host started last.
            MsgLog.Initialize(integrator);
            Server.Register("local", "BottomAlarmManager", Manager);
            Server.Register("local", "BottomAlarmClient", Client);
            Manager.AcquireServices(integrator);
            Client.AcquireServices(integrator);
            Manager.Start();
            Client.Start();
        }
    }
}
