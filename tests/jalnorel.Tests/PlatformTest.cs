using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using jalnorel;
using JalnorelServer;
using MQTTnet;
using Xunit;
using static jalnorel.WindowsApi;

// Each test starts the platform stand-in, which listens for softphones on the one port its seed names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jalnorel.Tests;

/// <summary>
///     Starts the platform stand-in on free ports and logs alice in, as the softphone does; what the library hands on to
///     the program is kept in channels.
/// </summary>
public abstract class PlatformTest : IAsyncLifetime
{
    protected readonly WindowsApi Api = new();
    /// <summary>
    /// Unbounded channels let the event handlers write with TryWrite without ever waiting, so items
    /// pile up until a test reads them.
    /// </summary>
    protected readonly Channel<List<CallInfo>> MyCalls = Channel.CreateUnbounded<List<CallInfo>>();
    protected readonly Channel<(CallInfo[] Calls, string LineId)> Supervised = Channel.CreateUnbounded<(CallInfo[], string)>();
    protected readonly Channel<InfoInformation> Notices = Channel.CreateUnbounded<InfoInformation>();
    protected readonly Channel<bool> Connection = Channel.CreateUnbounded<bool>();
    /// <summary>
    /// Ports are picked when the fixture is built, so each test instance has its own pair, and a
    /// restart in a test reuses the same pair.
    /// </summary>
    protected readonly int RestPort = FreePort();
    protected readonly int MqttPort = FreePort();
    protected Platform Platform;

    protected string Server => $"http://localhost:{RestPort}";

    public async Task InitializeAsync()
    {
        await StartPlatformAsync();
        Api.LineCallsChanged += calls => MyCalls.Writer.TryWrite(calls);
        Api.SupervisedCallsChanged += (calls, lineId) => Supervised.Writer.TryWrite((calls, lineId));
        Api.InformationReceived += info => Notices.Writer.TryWrite(info);
        Api.ConnectionChanged += connected => Connection.Writer.TryWrite(connected);
        await Api.ConnectAsync(Server, "alice", "alice");
        // A short reconnect delay, so the connection that comes back after a restart in ServerGone
        // is seen well within the five seconds of Next.
        Api.Mqtt.ReconnectDelay = TimeSpan.FromMilliseconds(200);
    }

    public async Task DisposeAsync()
    {
        await Api.DisconnectAsync();
        await Platform.DisposeAsync();
    }

    /// <summary>
    /// Also used to restart the platform inside a test, so AnswerDelay is set again on each new
    /// instance, and the Platform field then points at the new one, which DisposeAsync stops.
    /// </summary>
    protected async Task StartPlatformAsync()
    {
        Platform = await Platform.StartAsync(RestPort, MqttPort, Path.Combine(AppContext.BaseDirectory, "seed.json"));
        Platform.AnswerDelay = TimeSpan.FromMilliseconds(100);
    }

    /// <summary>
    /// Tests call this before asking for another line's calls with RcGetCallInfoAsync, then read
    /// the answer from Supervised.
    /// </summary>
    protected Task SubscribeAsync(string lineId) =>
        Api.Mqtt.MqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic(Api.Mqtt.EventTopic(lineId)).WithAtLeastOnceQoS().Build());

    /// <summary>The first item of the channel that matches, within five seconds.</summary>
    protected static async Task<T> Next<T>(Channel<T> channel, Func<T, bool> until)
    {
        using CancellationTokenSource timeout = new(TimeSpan.FromSeconds(5));
        // One five-second token covers all reads, so the total wait is bounded; ReadAsync then
        // throws OperationCanceledException and fails the test.
        while (true)
        {
            T item = await channel.Reader.ReadAsync(timeout.Token);
            // Items that don't match are consumed and dropped, so a later Next won't see them.
            if (until(item))
            {
                return item;
            }
        }
    }

    /// <summary>
    /// Matches the first list that holds any call in the state, e.g. waiting for RINGING skips
    /// earlier lists with only other states.
    /// </summary>
    protected Task<List<CallInfo>> NextMyCalls(CallInfo.State state) => Next(MyCalls, calls => calls.Any(c => c.state == state));

    private static int FreePort()
    {
        // Port 0 lets the OS choose a free port; stopping the listener releases it so the platform
        // can bind it.
        TcpListener listener = new(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
