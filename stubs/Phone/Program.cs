// The start: dotnet run --project stubs/Phone [Section.Field=value ...] < commands
using System;
using System.IO;
using System.Threading;
using Phone;
using Servers;
using StandIn;

var servers = StandInServers.StartAsync(5080).GetAwaiter().GetResult();
foreach (var setting in args)
    PhoneUser.ApplySetting(setting);

var phone = new PhoneUser();
Console.Write(phone.Launch());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("$ " + line);
    Console.Write(phone.Run(line));
}

Handset.KillApp();
// The phone's main thread stops here, so the servers finish off the thread pool.
SynchronizationContext.SetSynchronizationContext(null);
servers.DisposeAsync().AsTask().GetAwaiter().GetResult();
Directory.Delete(Handset.DataDirectory, true);
