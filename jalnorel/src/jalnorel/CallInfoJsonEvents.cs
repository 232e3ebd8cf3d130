/*
 * Plain data classes that Newtonsoft.Json fills from JSON event messages; they hold no logic. Some
 * types map JSON keys to PascalCase properties through JsonProperty attributes, while others
 * expose public fields whose names are the JSON keys themselves. CallJsonEvent and CallJsonInfo
 * wrap EventParams, which in turn holds two EventInformation records. The voicemail, fax and
 * missed-call wrappers each pair a "status" object of counters with an "event" object.
 */
using Newtonsoft.Json;

namespace jalnorel;

/// <summary>
/// Field names match the JSON keys directly, so renaming a field stops it from being filled.
/// </summary>
public class EventInformation
{
    public string alpha;
    public bool clir;
    public string dialed;
    public bool has_redirect;
    public bool is_caller;
    public string number;
    public string redirect_alpha;
    public bool redirect_clir;
    public string redirect_number;
}

public class EventParams
{
    public string callInfo;
    public string lineid;
    public int duration;
    public int callid;
    public int oldcallid;
    public string state;
    /// <summary>
    /// The same shape serves both parties of the call.
    /// </summary>
    public EventInformation my_info;
    public EventInformation other_info;
}

public class InfoInformation
{
    public int nbNew;
    public int nbOld;
    public int nbQuota;
    public string typeEvent;
    /// <summary>
    /// Unlike the property-based events, this timestamp is a public field.
    /// </summary>
    public int timestampEvent;
    public string fromEvent;
    public string numberEvent;
    public string alphaEvent;
}

public class PhoneJsonEvent
{
    [JsonProperty("command")] public string Command { get; set; }
    /// <summary>
    /// This holds the nested "parameters" object, which gives a call's destination and id.
    /// </summary>
    [JsonProperty("parameters")] public PhoneparamsJsonEvent Parameters { get; set; }
}

public class SoftphoneSessionJsonEvent
{
    [JsonProperty("device_id")] public string Id { get; set; }
    [JsonProperty("device_type")] public string Type { get; set; }
    [JsonProperty("device_name")] public string Name { get; set; }
    [JsonProperty("state")] public string State { get; set; }
}

public class PhoneparamsJsonEvent
{
    [JsonProperty("destination")] public string Destination { get; set; }
    /// <summary>
    /// Held as a string, whereas EventParams.callid is an int.
    /// </summary>
    [JsonProperty("callid")] public string Callid { get; set; }
}

public class MevoJsonEvent
{
    [JsonProperty("status")] public StatusMevo Status { get; set; }
    [JsonProperty("event")] public EventMevo Event { get; set; }
}

public class EventMevo
{
    [JsonProperty("type")] public string Type { get; set; }
    /// <summary>
    /// Kept as an Int32, so a JSON value outside that range makes deserialization fail.
    /// </summary>
    [JsonProperty("timestamp")] public int Timestamp { get; set; }
    [JsonProperty("from")] public string From { get; set; }
}

public class FaxJsonEvent
{
    [JsonProperty("status")] public FaxStatus Status { get; set; }
    [JsonProperty("event")] public FaxEvent Event { get; set; }
}

public class FaxEvent
{
    [JsonProperty("type")] public string Type { get; set; }
    [JsonProperty("timestamp")] public int Timestamp { get; set; }
    [JsonProperty("from")] public string From { get; set; }
    [JsonProperty("pages")] public int Pages { get; set; }
}

public class FaxStatus
{
    [JsonProperty("new")] public int New { get; set; }
    [JsonProperty("old")] public int Old { get; set; }
}

public class StatusMevo
{
    [JsonProperty("new")] public int New { get; set; }
    [JsonProperty("old")] public int Old { get; set; }
    [JsonProperty("quota")] public int Quota { get; set; }
}

public class CallMissedJsonEvent
{
    [JsonProperty("status")] public StatusEvent Status { get; set; }
    [JsonProperty("event")] public CallEvent Event { get; set; }
}

public class CallEvent
{
    [JsonProperty("type")] public string Type { get; set; }
    [JsonProperty("timestamp")] public int Timestamp { get; set; }
    [JsonProperty("number")] public string Number { get; set; }
    [JsonProperty("alpha")] public string Alpha { get; set; }
}

/// <summary>
/// Has no members, so any keys inside a missed call's "status" object are dropped on
/// deserialization.
/// </summary>
public class StatusEvent
{
}

public class CallJsonEvent
{
    public string type;
    public EventParams parameters;
}

/// <summary>
/// Differs from CallJsonEvent only in that "parameters" is read as a JSON array.
/// </summary>
public class CallJsonInfo
{
    public string type;
    public EventParams[] parameters;
}
