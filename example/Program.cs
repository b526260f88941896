// Runs the host stand-in with both components for the product group given (Sonar by
// default, or Echosounder), sends a few pings of which some breach the limits, and prints what the
// components publish and the status messages.
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.Stubs;

string productGroup = args.Length > 0 ? args[0] : "Sonar";
Host host = new Host(productGroup);
Printer printer = new Printer();
foreach (string path in new[] { "local/BottomAlarmManager/BottomProfilesAlarmStatusLastPing", "local/BottomAlarmClient/BottomAlarmState", "local/BottomAlarmClient/BottomProfilesCausingAlarm" })
    printer.Watch(host.Server, path);

if (productGroup == "Echosounder")
{
    // Limits: shallower than 10 m or deeper than 1000 m.
    host.Server.Publish(ParameterServer.ChannelsPath, new[] { "ES38" });
    host.Operation.StartOperation();
    for (ulong time = 1; time <= 8; time++)
    {
        double depth = time < 8 ? 5.0 : 50.0;
        Console.WriteLine("Ping time " + time + ": ES38 depth " + depth + " m");
        host.Processing.Send("ES38", time, depth);
    }
    host.Operation.TerminateOperation();
}
else
{
    // Limits: closer than 100 m and less than 10 m below. Points are X, Y, Z.
    host.Server.Publish(ParameterServer.ProfilesPath, new[] { "PV1", "PV2" });
    Console.WriteLine("Ping 1: PV1 point 50 m away, 20 m below");
    host.Profiles.Send(1, "PV1", 30, 40, 20);
    Console.WriteLine("Ping 2: PV1 point 50 m away, 5 m below; PV2 second point 60 m away, 8 m below");
    host.Profiles.Send(2, "PV1", 30, 40, 5);
    host.Profiles.Send(2, "PV2", 120, 0, 5, 60, 0, 8);
    Console.WriteLine("Ping 3: PV1 point 50 m away, 20 m below");
    host.Profiles.Send(3, "PV1", 30, 40, 20);
}

class Printer : IParameterSubscriber2
{
    private readonly Dictionary<int, string> _paths = new Dictionary<int, string>();

    public void Watch(ParameterServer server, string path)
    {
        int cookie = 0, hr = 0;
        server.Subscribe_r(path, this, ref cookie, ref hr);
        _paths[cookie] = path;
    }

    public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
    {
    }

    public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
    {
        Console.WriteLine("  " + _paths[lCookie] + " = \"" + vPar + "\"");
    }
}
