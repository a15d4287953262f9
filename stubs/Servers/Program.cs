// Runs the stand-in servers on their own: dotnet run --project stubs/Servers [port]
using System;
using System.Threading;
using Servers;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var servers = await StandInServers.StartAsync(port);
Console.WriteLine($"Stand-in identity provider and backend on {servers.BaseUrl}");
Thread.Sleep(Timeout.Infinite);
