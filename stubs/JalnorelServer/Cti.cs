// Stand-in for the Bridevio platform's CTI: an MQTT broker and a plain simulation of the lines' calls. Each command
// published on /<server>/command/<lineid> changes the calls of that line and publishes the matching events on
// /<server>/event/<lineid> (CallJsonEvent, CallJsonInfo, MevoJsonEvent, FaxJsonEvent, CallMissedJsonEvent).
using System.Net;
using jalnorel;
using jalnorel.WebServices;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using static jalnorel.WindowsApi;

namespace JalnorelServer;

/// <summary>One leg of a call, on one line; an internal call has a leg on each line, joined by peer.</summary>
public class Leg
{
    public ulong id;
    public string line;
    public string state;
    public string number;
    public string name;
    public bool caller;
    public bool answered;
    public DateTime start;
    [JsonIgnore] public Leg peer;
    /// <summary>The call's id between the platform and the softphone of its line, while one knows of it.</summary>
    [JsonIgnore] public string sip;
}

public partial class Platform
{
    private readonly List<MqttApplicationMessage> _outbox = new();
    private MqttServer _mqtt;
    private ulong _nextCallId = 1;

    /// <summary>How long an outside number takes to answer a call.</summary>
    public TimeSpan AnswerDelay { get; set; } = TimeSpan.FromSeconds(1);

    private async Task StartMqttAsync()
    {
        _mqtt = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(MqttPort)
            .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback).Build());
        _mqtt.ValidatingConnectionAsync += e =>
        {
            lock (_lock)
            {
                if (!_data.users.Any(u => u.login == e.UserName && u.password == e.Password))
                {
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                }
            }

            return Task.CompletedTask;
        };
        _mqtt.InterceptingPublishAsync += async e =>
        {
            string prefix = $"/{_data.server}/command/";
            if (e.ApplicationMessage.Topic.StartsWith(prefix))
            {
                PhoneJsonEvent command = JsonConvert.DeserializeObject<PhoneJsonEvent>(e.ApplicationMessage.ConvertPayloadToString());
                lock (_lock)
                {
                    Execute(BareLineId(e.ApplicationMessage.Topic[prefix.Length..]), command.Command, command.Parameters?.Destination, command.Parameters?.Callid);
                }

                await FlushAsync();
            }
        };
        await _mqtt.StartAsync();
    }

    private static string BareLineId(string lineId) => lineId.Length > 2 && lineId[0] == '0' && "IMW".Contains(lineId[1]) ? lineId[2..] : lineId;

    private PhoneInfo Line(string lineId) => _data.lines.FirstOrDefault(l => l.line_id_select == lineId);

    /// <summary>A line by its id, its short number, its E164 or its national form.</summary>
    private PhoneInfo FindLine(string destination)
    {
        string e164 = destination?.StartsWith('0') == true ? "+33" + destination[1..] : destination;
        return Line(BareLineId(destination ?? "")) ?? _data.lines.FirstOrDefault(l => l.e164.Contains(e164) || l.s164.Contains(destination));
    }

    private static string Name(PhoneInfo line) => (line.firstname + " " + line.lastname).Trim();

    private void Execute(string lineId, string command, string destination, string callId)
    {
        if (Line(lineId) == null)
        {
            return;
        }

        List<Leg> legs = _data.calls.Where(c => c.line == lineId).ToList();
        Leg leg = legs.FirstOrDefault(c => c.id.ToString() == callId);
        switch (command)
        {
            case "callinfo":
                Send(lineId, new CallJsonInfo { type = "callinfo", parameters = legs.Select(Params).ToArray() });
                break;
            case "dial":
                Dial(lineId, destination);
                break;
            case "answer":
                leg ??= legs.FirstOrDefault(c => c.state == "RINGING");
                if (leg?.state == "RINGING")
                {
                    Set(leg, "ACTIVE");
                    if (leg.peer != null) Set(leg.peer, "ACTIVE");
                }

                break;
            case "hold" when leg?.state == "ACTIVE":
                Set(leg, "HOLDING");
                break;
            case "retrieve" when leg?.state == "HOLDING":
                Set(leg, "ACTIVE");
                break;
            case "hangup" when leg != null:
                End(leg, true);
                if (leg.peer != null) End(leg.peer, true);
                break;
            case "divert":
                leg ??= legs.FirstOrDefault(c => c.state == "RINGING");
                if (leg?.state != "RINGING")
                {
                    break;
                }

                if (string.IsNullOrEmpty(destination))
                {
                    End(leg, false);
                    Voicemail(lineId, leg);
                }
                else
                {
                    Transfer(leg, destination);
                }

                break;
            case "sstransfer" when leg != null:
                Transfer(leg, destination);
                break;
            case "transfer" when leg != null && legs.FirstOrDefault(c => c.id.ToString() == destination) is Leg other:
                Leg a = leg.peer, b = other.peer;
                End(leg, true);
                End(other, true);
                Join(a, b, other);
                Join(b, a, leg);
                break;
        }
    }

    private void Dial(string lineId, string destination, string sip = null)
    {
        PhoneInfo from = Line(lineId);
        Account faxAccount = _data.users.FirstOrDefault(u => u.data.fax == destination);
        if (faxAccount != null)
        {
            DateTime now = DateTime.Now;
            faxAccount.faxesIn.Add(new DataFax { id = NewId("f"), number = from.e164.FirstOrDefault(), date = now, pages = 1 });
            _data.users.FirstOrDefault(u => u.line == lineId)?.faxesOut.Add(new DataFax { id = NewId("f"), number = destination, date = now, pages = 1 });
            Send(faxAccount.line, new FaxJsonEvent
            {
                Status = new FaxStatus { New = 1, Old = faxAccount.faxesIn.Count - 1 },
                Event = new FaxEvent { Type = "fax", Timestamp = (int)new DateTimeOffset(now).ToUnixTimeSeconds(), From = from.e164.FirstOrDefault(), Pages = 1 }
            });
            return;
        }

        PhoneInfo to = FindLine(destination);
        Leg leg = NewLeg(lineId, destination, to == null ? "" : Name(to), true, "ALERTING", sip);
        if (to != null)
        {
            Leg peer = NewLeg(to.line_id_select, from.e164.FirstOrDefault(), Name(from), false, "RINGING");
            leg.peer = peer;
            peer.peer = leg;
            return;
        }

        Task.Delay(AnswerDelay).ContinueWith(async _ =>
        {
            lock (_lock)
            {
                if (leg.state == "ALERTING") Set(leg, "ACTIVE");
            }

            await FlushAsync();
        });
    }

    private Leg NewLeg(string lineId, string number, string name, bool caller, string state, string sip = null)
    {
        Leg leg = new() { id = CallIdOn(lineId, 0), line = lineId, number = number, name = name, caller = caller, start = DateTime.Now, sip = sip };
        _data.calls.Add(leg);
        Set(leg, state);
        return leg;
    }

    /// <summary>Sends a call to a line of the platform, or out of it to an outside number.</summary>
    private void Transfer(Leg leg, string destination)
    {
        if (FindLine(destination) is PhoneInfo to)
        {
            Move(leg, to);
        }
        else
        {
            End(leg, false);
        }
    }

    /// <summary>
    ///     Moves a call to another line: it leaves this one and rings there as an incoming call, or waits there when it is a
    ///     park. It keeps its id, unless it comes onto a softphone's line or another call of that line has it.
    /// </summary>
    private void Move(Leg leg, PhoneInfo to)
    {
        EventParams left = Params(leg);
        left.state = "DISCONNECTED";
        Send(leg.line, new CallJsonEvent { type = "call", parameters = left });
        Sip(leg, "BYE", 0);
        leg.sip = null;
        leg.id = CallIdOn(to.line_id_select, leg.id);
        leg.line = to.line_id_select;
        leg.caller = false;
        Set(leg, to.function == PhoneInfo.eFunction.Park ? "HOLDING" : "RINGING");
    }

    /// <summary>After a transfer, the far end of one call talks to the far end of the other.</summary>
    private void Join(Leg leg, Leg peer, Leg farEnd)
    {
        if (leg == null)
        {
            return;
        }

        leg.peer = peer;
        leg.number = farEnd.number;
        leg.name = farEnd.name;
        Set(leg, "ACTIVE");
    }

    private void Set(Leg leg, string state)
    {
        bool answered = leg.answered;
        leg.state = state;
        leg.answered |= state == "ACTIVE";
        Send(leg.line, new CallJsonEvent { type = "call", parameters = Params(leg) });
        SipState(leg, answered);
    }

    /// <summary>
    ///     The id of a call coming onto a line: on a line whose softphone is registered, its rank there, the lowest free
    ///     from 1 to 4, as the softphone numbers its calls; elsewhere the id it has, or a new one when that line has it.
    /// </summary>
    private ulong CallIdOn(string lineId, ulong id)
    {
        List<ulong> taken = _data.calls.Where(c => c.line == lineId).Select(c => c.id).ToList();
        ulong rank = _softphones.ContainsKey(lineId) ? Enumerable.Range(1, 4).Select(r => (ulong)r).FirstOrDefault(r => !taken.Contains(r)) : 0;
        id = rank > 0 ? rank : id;
        while (id == 0 || taken.Contains(id))
        {
            id = _nextCallId++;
        }

        return id;
    }

    /// <summary>Ends a leg; when record is set, the call goes to the history of the line's user, a missed one with a notice.</summary>
    private void End(Leg leg, bool record)
    {
        Set(leg, "DISCONNECTED");
        _data.calls.Remove(leg);
        Account account = _data.users.FirstOrDefault(u => u.line == leg.line);
        if (!record || account == null)
        {
            return;
        }

        int duration = (int)(DateTime.Now - leg.start).TotalSeconds;
        if (leg.caller)
        {
            account.outgoing.Add(new DataOutCall { number = leg.number, name = leg.name, date = leg.start, duration = duration });
            return;
        }

        account.incoming.Add(new DataInCall { number = leg.number, name = leg.name, date = leg.start, duration = leg.answered ? duration : 0, missed = !leg.answered });
        if (!leg.answered)
        {
            Send(leg.line, new CallMissedJsonEvent { Status = new StatusEvent(), Event = new CallEvent { Type = "callmissed", Timestamp = (int)DateTimeOffset.Now.ToUnixTimeSeconds(), Number = leg.number, Alpha = leg.name } });
        }
    }

    private void Voicemail(string lineId, Leg leg)
    {
        Account account = _data.users.FirstOrDefault(u => u.line == lineId);
        if (account == null)
        {
            return;
        }

        account.mevo.messages.Add(new DataMevo { id = NewId("m"), from = leg.number, date = DateTime.Now, duration = (int)(DateTime.Now - leg.start).TotalSeconds, unread = true });
        Send(lineId, new MevoJsonEvent
        {
            Status = new StatusMevo { New = account.mevo.messages.Count(m => m.unread), Old = account.mevo.messages.Count(m => !m.unread), Quota = account.mevo.quota },
            Event = new EventMevo { Type = "mevo", Timestamp = (int)DateTimeOffset.Now.ToUnixTimeSeconds(), From = leg.number }
        });
    }

    private EventParams Params(Leg leg)
    {
        PhoneInfo line = Line(leg.line);
        return new EventParams
        {
            lineid = line.full_line_id_select,
            callid = (int)leg.id,
            state = leg.state,
            duration = (int)(DateTime.Now - leg.start).TotalSeconds,
            my_info = new EventInformation { number = line.e164.FirstOrDefault(), alpha = Name(line), is_caller = leg.caller },
            other_info = new EventInformation { number = leg.number, alpha = leg.name, is_caller = !leg.caller }
        };
    }

    private void Send(string lineId, object json)
    {
        _outbox.Add(new MqttApplicationMessageBuilder().WithTopic($"/{_data.server}/event/{Line(lineId).full_line_id_select}")
            .WithPayload(JsonConvert.SerializeObject(json)).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build());
    }

    private async Task FlushAsync()
    {
        MqttApplicationMessage[] messages;
        lock (_lock)
        {
            messages = _outbox.ToArray();
            _outbox.Clear();
        }

        foreach (MqttApplicationMessage message in messages)
        {
            await _mqtt.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "JalnorelServer" });
        }
    }
}
