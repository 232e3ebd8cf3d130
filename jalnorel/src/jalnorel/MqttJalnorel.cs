/*
 * Connects one line to the CTI platform over MQTT. It publishes commands to a line's command topic
 * and turns events from the subscribed event topic into call lists and information notices for
 * WindowsApi. ConnectAsync must run first: it stores the client options, subscribes and asks for
 * the current calls. OnMessage dispatches each event by its type, and call events go through
 * UpdateCalls, which keeps a per-line table of calls under a lock. When the connection drops
 * unexpectedly, OnDisconnected reports it and starts ReconnectAsync, which retries with the stored
 * options until it succeeds or DisconnectAsync sets _closing.
 */
using log4net;
using MQTTnet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static jalnorel.WindowsApi;

namespace jalnorel;

/// <summary>
///     The MQTT side of the CTI: commands go to /&lt;server&gt;/command/&lt;lineid&gt;, the events of a line come from
///     /&lt;server&gt;/event/&lt;lineid&gt; (CallJsonEvent, CallJsonInfo, MevoJsonEvent, FaxJsonEvent, CallMissedJsonEvent).
/// </summary>
public class MqttJalnorel
{
    private static readonly WindowMessage Message = new(LogManager.GetLogger(typeof(MqttJalnorel)));
    /// <summary>
    /// Maps each line id to its calls, keyed by call id. UpdateCalls accesses it only under a lock
    /// on this dictionary.
    /// </summary>
    private readonly Dictionary<string, Dictionary<ulong, CallInfo>> _calls = new();
    /// <summary>
    /// Kept from ConnectAsync so that reconnects reuse the same client id and session.
    /// </summary>
    private MqttClientOptions _options;
    /// <summary>
    /// Set by DisconnectAsync. It stops the reconnect loop and keeps a requested disconnect from
    /// being handled as a lost connection.
    /// </summary>
    private bool _closing;

    public MqttJalnorel(WindowsApi windowsApi, string lineId)
    {
        WindowsApi = windowsApi;
        LineId = lineId;
        MqttClient = new MqttClientFactory().CreateMqttClient();
        MqttClient.ApplicationMessageReceivedAsync += OnMessage;
        MqttClient.DisconnectedAsync += OnDisconnected;
    }

    public WindowsApi WindowsApi { get; }
    public string LineId { get; }
    public IMqttClient MqttClient { get; }
    public TimeSpan ReconnectDelay { get; set; } = TimeSpan.FromSeconds(3);

    public string EventTopic(string lineId) => $"/{WindowsApi.ServerJalnorel}/event/{lineId}";

    internal async Task ConnectAsync(string host, int port, string login, string password)
    {
        _options = new MqttClientOptionsBuilder().WithTcpServer(host, port).WithCredentials(login, password)
            .WithClientId($"softphone-{login}-{Guid.NewGuid():N}").WithCleanSession(false).Build();
        await MqttClient.ConnectAsync(_options);
        // The subscription is made before call info is requested, so the CallJsonInfo answer
        // arrives on a topic already subscribed.
        await SubscribeLineAsync();
    }

    internal async Task DisconnectAsync()
    {
        _closing = true;
        await MqttClient.DisconnectAsync();
    }

    /// <summary>Asks the platform for the calls of a line; they come back as a CallJsonInfo on the line's event topic.</summary>
    public Task RcGetCallInfoAsync(string lineId) => PublishAsync(lineId, "callinfo", null, null);

    internal void Command(string lineId, string command, string destination = null, string callId = null)
    {
        Message.Debug($"(MqttJalnorel::Command) {command} on [{lineId}] callid [{callId}] destination [{destination}]");
        // Blocks the caller until the publish task completes, and its exceptions reach the caller.
        PublishAsync(lineId, command, destination, callId).GetAwaiter().GetResult();
    }

    private Task PublishAsync(string lineId, string command, string destination, string callId)
    {
        // Destination and call id may be null, as for the callinfo request.
        PhoneJsonEvent json = new() { Command = command, Parameters = new PhoneparamsJsonEvent { Destination = destination, Callid = callId } };
        return MqttClient.PublishAsync(new MqttApplicationMessageBuilder().WithTopic($"/{WindowsApi.ServerJalnorel}/command/{lineId}")
            .WithPayload(JsonConvert.SerializeObject(json)).WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce).Build());
    }

    private async Task SubscribeLineAsync()
    {
        await MqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic(EventTopic(WindowsApi.LineInfo.full_line_id_select)).WithAtLeastOnceQoS().Build());
        await RcGetCallInfoAsync(LineId);
    }

    private Task OnMessage(MqttApplicationMessageReceivedEventArgs e)
    {
        string topic = e.ApplicationMessage.Topic;
        // The line id is the last segment of the topic.
        string lineId = topic.Substring(topic.LastIndexOf('/') + 1);
        try
        {
            JObject json = JObject.Parse(e.ApplicationMessage.ConvertPayloadToString());
            // The type is read at the root or under event. Unknown or missing types are ignored.
            switch ((string)json["type"] ?? (string)json["event"]?["type"])
            {
                case "call":
                    UpdateCalls(lineId, new[] { json.ToObject<CallJsonEvent>().parameters }, false);
                    break;
                case "callinfo":
                    UpdateCalls(lineId, json.ToObject<CallJsonInfo>().parameters, true);
                    break;
                case "mevo":
                    MevoJsonEvent mevo = json.ToObject<MevoJsonEvent>();
                    WindowsApi.OnInformation(new InfoInformation { typeEvent = "mevo", nbNew = mevo.Status.New, nbOld = mevo.Status.Old, nbQuota = mevo.Status.Quota, timestampEvent = mevo.Event.Timestamp, fromEvent = mevo.Event.From });
                    break;
                case "fax":
                    FaxJsonEvent fax = json.ToObject<FaxJsonEvent>();
                    WindowsApi.OnInformation(new InfoInformation { typeEvent = "fax", nbNew = fax.Status.New, nbOld = fax.Status.Old, timestampEvent = fax.Event.Timestamp, fromEvent = fax.Event.From });
                    break;
                case "callmissed":
                    CallMissedJsonEvent missed = json.ToObject<CallMissedJsonEvent>();
                    WindowsApi.OnInformation(new InfoInformation { typeEvent = "callmissed", timestampEvent = missed.Event.Timestamp, numberEvent = missed.Event.Number, alphaEvent = missed.Event.Alpha });
                    break;
            }
        }
        catch (Exception ex)
        {
            // Unreadable payloads are logged and dropped, and the handler still returns a
            // completed task.
            Message.Error($"(MqttJalnorel::OnMessage) unreadable event on [{topic}] : ", ex);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    ///     Keeps the calls of each line: an event changes one call, a CallJsonInfo replaces them all. A disconnected call is
    ///     handed on once, then forgotten.
    /// </summary>
    private void UpdateCalls(string lineId, EventParams[] events, bool replace)
    {
        CallInfo[] calls;
        lock (_calls)
        {
            // A callinfo answer, or the first event seen for a line, starts from an empty table.
            if (replace || !_calls.TryGetValue(lineId, out Dictionary<ulong, CallInfo> line))
            {
                _calls[lineId] = line = new Dictionary<ulong, CallInfo>();
            }

            foreach (EventParams p in events)
            {
                // An event for a call id already in the table overwrites that call's previous
                // state.
                line[(ulong)p.callid] = CallInfo.FromEvent(p);
            }

            // The snapshot is taken before disconnected calls are removed, so listeners see each
            // disconnect exactly once. For example, call 1 ACTIVE and call 2 DISCONNECTED give [1,
            // 2], and the next event lists only call 1.
            calls = line.Values.ToArray();
            foreach (CallInfo call in calls.Where(c => c.state == CallInfo.State.DISCONNECTED))
            {
                line.Remove(call.callId);
            }
        }

        // The selected line feeds the main call list and any other line goes to supervision. Both
        // run after the lock is released.
        if (lineId == WindowsApi.LineInfo.full_line_id_select)
        {
            WindowsApi.OnLineCalls(calls.ToList());
        }
        else
        {
            WindowsApi.OnSupervisedCalls(calls, lineId);
        }
    }

    private Task OnDisconnected(MqttClientDisconnectedEventArgs e)
    {
        // Only an unexpected loss of a connection that was established starts reconnecting.
        if (!_closing && e.ClientWasConnected)
        {
            Message.Error($"(MqttJalnorel::OnDisconnected) connection lost : {e.Reason}");
            WindowsApi.OnConnection(false);
            // Runs in the background so that this handler returns at once.
            _ = Task.Run(ReconnectAsync);
        }

        return Task.CompletedTask;
    }

    private async Task ReconnectAsync()
    {
        while (!_closing)
        {
            // Waits before each attempt, three seconds by default.
            await Task.Delay(ReconnectDelay);
            try
            {
                MqttClientConnectResult result = await MqttClient.ConnectAsync(_options);
                // Without a kept session the subscription is gone, so it is made again, which also
                // asks for the calls again. With a session present, neither step is repeated.
                if (!result.IsSessionPresent)
                {
                    await SubscribeLineAsync();
                }

                Message.Info("(MqttJalnorel::ReconnectAsync) connection back");
                WindowsApi.OnConnection(true);
                return;
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and the loop tries again.
                Message.Debug($"(MqttJalnorel::ReconnectAsync) still offline : {ex.Message}");
            }
        }
    }
}
