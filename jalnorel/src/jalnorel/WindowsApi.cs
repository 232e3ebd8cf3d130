using jalnorel.WebServices;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace jalnorel;

/// <summary>
///     The CTI client of the Bridevio platform: the REST client, the user's lines, and the remote control of the lines'
///     calls over MQTT. The calls of the lines come back as events.
/// </summary>
public class WindowsApi
{
    private static readonly WindowMessage Message = new(LogManager.GetLogger(typeof(WindowsApi)));
    private List<PhoneInfo> _lines = new();

    /// <summary>The calls of the user's own line, after each change.</summary>
    public event Action<List<CallInfo>> LineCallsChanged;

    /// <summary>The calls of another subscribed line (a supervised user, a queue or a park), with its CTI line id.</summary>
    public event Action<CallInfo[], string> SupervisedCallsChanged;

    /// <summary>A voicemail, fax or missed-call notice (typeEvent "mevo", "fax" or "callmissed").</summary>
    public event Action<InfoInformation> InformationReceived;

    /// <summary>false when the connection to the platform is lost, true when it is back.</summary>
    public event Action<bool> ConnectionChanged;

    public RestJalnorel WebServices { get; private set; }
    public MqttJalnorel Mqtt { get; private set; }
    public string Company { get; private set; }
    public string ServerJalnorel { get; private set; }
    public PhoneInfo LineInfo { get; private set; }

    /// <summary>
    ///     Logs in to the platform at server (the address of its REST API, https when it names no scheme), loads the lines and connects the CTI.
    ///     Returns the user's own line. A refused login is thrown as a WindowMessage.
    /// </summary>
    public async Task<PhoneInfo> ConnectAsync(string server, string login, string password)
    {
        WebServices = new RestJalnorel(server);
        // This answer gives the broker port used below. The broker's host is taken from the REST
        // server's host, not from auth.server.
        AuthResponse auth = WebServices.Login(login, password).response;
        ServerJalnorel = auth.server;
        Company = WebServices.GetUser().data.company;
        _lines = WebServices.GetLines();
        // First throws InvalidOperationException when no line is Mine. When several are, the first
        // in the platform's order is taken.
        LineInfo = _lines.First(l => l.function == PhoneInfo.eFunction.Mine);
        // MQTT works with the bare line id; the full CTI id is only logged here.
        Mqtt = new MqttJalnorel(this, LineInfo.line_id_select);
        // The broker is given the same login and password as the REST login.
        await Mqtt.ConnectAsync(WebServices.Server.Host, auth.mqtt_port, login, password);
        Message.Info($"(WindowsApi::ConnectAsync) {login} connected to {server}, line [{LineInfo.full_line_id_select}]");
        return LineInfo;
    }

    /// <summary>
    /// Before ConnectAsync there is no client, and this completes at once.
    /// </summary>
    public Task DisconnectAsync() => Mqtt?.DisconnectAsync() ?? Task.CompletedTask;

    /// <summary>
    /// False before ConnectAsync.
    /// </summary>
    public bool IsConnected() => Mqtt != null && Mqtt.MqttClient.IsConnected;

    public IEnumerable<PhoneInfo> GetAdministratedLinesUserInfo() => _lines.Where(l => l.function == PhoneInfo.eFunction.User);

    public IEnumerable<PhoneInfo> GetAdministratedLinesGroupInfo() => _lines.Where(l => l.function == PhoneInfo.eFunction.Group);

    public IEnumerable<PhoneInfo> GetQueueLinesRingInfo() => _lines.Where(l => l.function == PhoneInfo.eFunction.Ring);

    public IEnumerable<PhoneInfo> GetQueueLinesParkInfo() => _lines.Where(l => l.function == PhoneInfo.eFunction.Park);

    /// <summary>The CTI line id ("0I", "0M" or "0W" and the line) of a line given by its bare id.</summary>
    public string GetExternalId(string lineId) => _lines.FirstOrDefault(l => l.line_id_select == lineId)?.full_line_id_select ?? lineId;

    /// <summary>
    /// The Rc methods need ConnectAsync first, because Mqtt is null until then.
    /// </summary>
    public void RcAnswer(string lineId) => Mqtt.Command(lineId, "answer");

    public void RcDial(string lineId, string number) => Mqtt.Command(lineId, "dial", number);

    /// <summary>Diverts a ringing call to destination; to the line's voicemail when destination is empty.</summary>
    public void RcDivert(string lineId, string callId, string destination) => Mqtt.Command(lineId, "divert", destination, callId);

    /// <summary>
    /// The call id goes as decimal text, and no destination is sent.
    /// </summary>
    public void RcHold(string lineId, ulong callId) => Mqtt.Command(lineId, "hold", null, callId.ToString());

    public void RcRetrieve(string lineId, ulong callId) => Mqtt.Command(lineId, "retrieve", null, callId.ToString());

    public void RcHangup(string lineId, ulong callId) => Mqtt.Command(lineId, "hangup", null, callId.ToString());

    /// <summary>Single-step transfer of a call of lineId to the line destLineId (or to an outside number).</summary>
    public void RcSSTransfer(string lineId, ulong callId, string destLineId) => Mqtt.Command(lineId, "sstransfer", destLineId, callId.ToString());

    /// <summary>Joins the far ends of two calls of lineId and leaves both.</summary>
    public void RcTransfer(string lineId, ulong callId, ulong otherCallId) => Mqtt.Command(lineId, "transfer", otherCallId.ToString(), callId.ToString());

    internal void OnLineCalls(List<CallInfo> calls) => LineCallsChanged?.Invoke(calls);

    internal void OnSupervisedCalls(CallInfo[] calls, string lineId) => SupervisedCallsChanged?.Invoke(calls, lineId);

    internal void OnInformation(InfoInformation info) => InformationReceived?.Invoke(info);

    internal void OnConnection(bool connected) => ConnectionChanged?.Invoke(connected);

    public class PhoneInfo
    {
        public enum eFunction
        {
            Mine,
            User,
            Group,
            Ring,
            Park
        }

        public string line_id_select;
        public string full_line_id_select;
        public string firstname;
        public string lastname;
        public List<string> e164 = new();
        public List<string> s164 = new();
        /// <summary>
        /// Read and written as the member's name ("Mine", "Park"), not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))] public eFunction function;
    }

    public class CallInfo
    {
        public enum State
        {
            DISCONNECTED,
            DIALING,
            ALERTING,
            RINGING,
            ACTIVE,
            HOLDING
        }

        public ulong callId;
        public State state;
        public string otherInfoNumber;
        public string otherInfoName;
        public long duration;
        public bool myInfoIscaller;
        public bool otherInfoIscaller;

        /// <summary>
        /// state is matched ignoring case; a missing or unknown state reads as DISCONNECTED. A
        /// missing my_info or other_info gives null number and name, and false for its caller flag.
        /// </summary>
        public static CallInfo FromEvent(EventParams p) => new()
        {
            callId = (ulong)p.callid,
            state = Enum.TryParse(p.state, true, out State s) ? s : State.DISCONNECTED,
            otherInfoNumber = p.other_info?.number,
            otherInfoName = p.other_info?.alpha,
            duration = p.duration,
            myInfoIscaller = p.my_info?.is_caller ?? false,
            otherInfoIscaller = p.other_info?.is_caller ?? false
        };
    }
}
