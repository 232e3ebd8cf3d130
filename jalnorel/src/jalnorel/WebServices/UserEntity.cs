using System.Net;
using Newtonsoft.Json;

namespace jalnorel.WebServices;

public enum StatusWebServices
{
    /// <summary>
    /// ERROR is the first member, so a StatusWebServices field holds ERROR until something sets it.
    /// </summary>
    ERROR,
    SUCCESS
}

/// <summary>
///     Answer of the authentication: the user id, the token of the REST calls and where the CTI broker listens.
/// </summary>
public class AuthResponse
{
    public string user_id;
    public string token;
    public string server;
    public int mqtt_port;
}

public class InfoAuth
{
    public HttpStatusCode status;
    public AuthResponse response;
}

public class UserEntity
{
    /// <summary>
    /// Not read from or written to the JSON, so after deserialising it stays ERROR until set.
    /// </summary>
    [JsonIgnore] public StatusWebServices Status;
    public UserData data;
}

public class UserData
{
    public string firstname;
    public string lastname;
    public string company;
    public string mobile;
    public string fax;
    public string uiStorage;
    /// <summary>
    /// A reply without "Tty" leaves this empty list; an explicit null replaces it with null.
    /// </summary>
    public List<DataTty> Tty = new();
}

/// <summary>
///     A device of the user. The softphone device (model "CTI") carries the SIP account of its line.
/// </summary>
public class DataTty
{
    public string model;
    public string lineId;
    public string login;
    public string password;
    public string domain;
    public string proxy;
}

public class ContactBookmark
{
    public string id;
    public string type;

    public ContactBookmark()
    {
    }

    public ContactBookmark(string id, string type)
    {
        this.id = id;
        this.type = type;
    }
}

/// <summary>
///     A supervision button of the uiStorage. params is a mode prefix ("0I", "0M", "1;0;0;", "1;1;0;", "1;1;1;", "0;0;1;")
///     followed by a line id.
/// </summary>
public class SupervisionData
{
    public string id;
    public string label;
    public string function;
    public int orderTag;
    public string @params;

    public string GetParams() => @params;

    public string GetFunction() => function;

    /// <summary>
    /// "1;1;0;1234" gives "1;1;0;"; "0I1234", null or anything shorter than six characters gives
    /// "".
    /// </summary>
    public string GetParamsBis() => @params != null && @params.Length >= 6 && @params[1] == ';' ? @params.Substring(0, 6) : "";

    /// <summary>
    /// The title is null only when label is blank and params is null.
    /// </summary>
    public string GetTitle() => string.IsNullOrWhiteSpace(label) ? @params : label;
}

/// <summary>
///     A list answered by the platform, as { "data": [...] }.
/// </summary>
public class EntityList<T>
{
    public List<T> data = new();
}
