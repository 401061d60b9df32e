// Starts the platform stand-in (see PlatformServer.cs) with its data file, until stopped.
using System;
using System.IO;
using System.Threading;
using Platform;

var dataFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "platform.json");
using var server = new PlatformServer(PlatformData.Load(dataFile));
await server.StartAsync();
Console.WriteLine($"Gateway, register service, downloads and wake trigger: {server.BaseUrl}");
Console.WriteLine($"MQTT broker: {server.BrokerUrl}");
Console.WriteLine("Press Ctrl+C to stop.");

var stopped = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) =>
{
    e.Cancel = true;
    stopped.Set();
};
stopped.Wait();
