// Stand-in for the Bridevio platform: JalnorelServer [restPort] [mqttPort] [seed.json]
using JalnorelServer;

int restPort = args.Length > 0 ? int.Parse(args[0]) : 5080;
int mqttPort = args.Length > 1 ? int.Parse(args[1]) : 1883;
string seed = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "seed.json");
await using Platform platform = await Platform.StartAsync(restPort, mqttPort, seed);
Console.WriteLine($"Bridevio platform stand-in: REST on http://localhost:{restPort}, MQTT on localhost:{mqttPort}. Ctrl+C stops it.");
TaskCompletionSource stop = new();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.TrySetResult();
};
await stop.Task;
