namespace jalnorel.WebServices;

public class ForwardEntity
{
    public ForwardData data;
}

/// <summary>
///     The forwards of the user: all calls (usr), when busy (busy) and on no answer (na).
/// </summary>
public class ForwardData
{
    public Usr usr;
    public Busy busy;
    public Na na;
}

public class ForwardSection
{
    public List<DataForward> forwards = new();
}

public class Usr : ForwardSection
{
    public string name;
}

public class Busy : ForwardSection
{
}

public class Na : ForwardSection
{
}

public class DataForward
{
    public List<DataDest> dests = new();
}

public class DataDest
{
    public DataEntity entity;
    public int timeout;
}

/// <summary>
///     A destination: type NONE, PHONE, MEVO, E164, NUMBER or USER; data is a string or a DataOfEntityStructure.
/// </summary>
public class DataEntity
{
    public string type;
    public dynamic data;
}

public class DataOfEntityStructure
{
    public string dest;
    public string id;
}

public class ForwardEntityFormated
{
    public string userId;
    public string forwardType;
    public List<DataForward> forwards;
}
