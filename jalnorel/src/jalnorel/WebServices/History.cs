namespace jalnorel.WebServices;

public class DataCall
{
    public string number;
    public string name;
    public DateTime date;
    public int duration;
}

public class DataInCall : DataCall
{
    public bool missed;
}

public class DataOutCall : DataCall
{
}

public class DataMevo
{
    public string id;
    public string from;
    public DateTime date;
    public int duration;
    public bool unread;
}

/// <summary>
///     The voicemail box: its messages and how many it can hold.
/// </summary>
public class Mevo
{
    public int quota;
    public List<DataMevo> messages = new();
}

public class DataFax
{
    public string id;
    public string number;
    public DateTime date;
    public int pages;
}
