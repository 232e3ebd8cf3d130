// Stand-in for the SIP side of the Bridevio platform: softphones (the amsip stand-in) register on loopback UDP at the
// proxy that the users' softphone devices (Tty of model CTI) name, and their calls are the calls of their line in the
// CTI simulation. Plain text datagrams, one message each, described in the README.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JalnorelServer;

public partial class Platform
{
    private readonly Dictionary<string, IPEndPoint> _softphones = new();
    private UdpClient _sip;

    private void StartSip()
    {
        string proxy = _data.users.SelectMany(u => u.data.Tty).FirstOrDefault(t => t.model == "CTI" && t.proxy != null)?.proxy;
        if (proxy != null)
        {
            _sip = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(proxy[(proxy.LastIndexOf(':') + 1)..])));
            _ = Task.Run(ReceiveSipAsync);
        }
    }

    private async Task ReceiveSipAsync()
    {
        while (true)
        {
            UdpReceiveResult datagram;
            try
            {
                datagram = await _sip.ReceiveAsync();
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
            {
                continue; // Windows: a datagram sent to a softphone that has quit comes back as a reset
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException)
            {
                return;
            }

            lock (_lock)
            {
                OnSip(Encoding.UTF8.GetString(datagram.Buffer).Split(' ', 3), datagram.RemoteEndPoint);
            }

            await FlushAsync();
        }
    }

    /// <summary>A softphone registers with the login and password of its device, then places and handles its line's calls.</summary>
    private void OnSip(string[] message, IPEndPoint from)
    {
        string verb = message[0], id = message.ElementAtOrDefault(1) ?? "", argument = message.ElementAtOrDefault(2) ?? "";
        if (verb == "REGISTER")
        {
            string device = _data.users.SelectMany(u => u.data.Tty).FirstOrDefault(t => t.model == "CTI" && t.login == id && t.password == argument)?.lineId;
            if (device != null)
            {
                _softphones[device] = from;
            }

            SendSip(from, $"REGISTER {id} " + (device != null ? "200 OK" : "403 Forbidden"));
            return;
        }

        string line = _softphones.FirstOrDefault(s => s.Value.Equals(from)).Key;
        Leg leg = _data.calls.FirstOrDefault(c => c.line == line && c.sip == id);
        string command = verb switch { "ANSWER" => "answer", "HOLD" => "hold", "RETRIEVE" => "retrieve", "BYE" => "hangup", "REFER" => "sstransfer", _ => null };
        if (line != null && verb == "UNREGISTER")
        {
            _softphones.Remove(line);
        }
        else if (line != null && verb == "INVITE")
        {
            Dial(line, argument, id);
            if (!_data.calls.Any(c => c.sip == id))
            {
                SendSip(from, $"BYE {id} 0"); // the fax number takes the call at once
            }
        }
        else if (leg != null && command != null)
        {
            Execute(line, command, argument, leg.id.ToString());
        }
    }

    /// <summary>
    ///     A call of a line whose softphone is registered, as the softphone hears of it: a call that rings on the line comes
    ///     in, the call that the softphone placed rings and is answered, and a call that ends there is over.
    /// </summary>
    private void SipState(Leg leg, bool answered)
    {
        if (leg.state == "RINGING" && leg.sip == null && _softphones.ContainsKey(leg.line))
        {
            leg.sip = NewId("leg-");
            Sip(leg, "INVITE", 0);
        }
        else if (leg.state == "ALERTING" && leg.caller)
        {
            Sip(leg, "RESPONSE", 100);
            Sip(leg, "RESPONSE", 180);
        }
        else if (leg.state == "ACTIVE" && leg.caller && !answered)
        {
            Sip(leg, "RESPONSE", 200);
        }
        else if (leg.state == "DISCONNECTED")
        {
            Sip(leg, "BYE", 0);
        }
    }

    /// <summary>A message about a call to the softphone of its line, with the identity of the far end.</summary>
    private void Sip(Leg leg, string verb, int code)
    {
        if (leg.sip != null && _softphones.TryGetValue(leg.line, out IPEndPoint softphone))
        {
            SendSip(softphone, $"{verb} {leg.sip} {code} \"{leg.name}\" <sip:{leg.number}@{_data.server}>");
        }
    }

    private void SendSip(IPEndPoint to, string message) => _sip.Send(Encoding.UTF8.GetBytes(message), to);
}
