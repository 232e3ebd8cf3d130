namespace jalnorel.WebServices;

/// <summary>
///     A personal contact of the user. A shared one is also listed in the company directory.
/// </summary>
public class DataContactUser
{
    public string contactId;
    public string civility;
    public string firstname;
    public string lastname;
    public string company;
    public string mail;
    public string mobile;
    public string telephone;
    public string telephoneOther;
    public string fax;
    public string address;
    public string postalcode;
    public string city;
    public string url;
    public string description;
    public string relationship;
    public bool shared;

    public void SetAddress(string address)
    {
        this.address = string.IsNullOrWhiteSpace(address) ? "" : address.Trim();
    }
}

/// <summary>
///     An entry of the company directory: a user of the platform (userId, with the numbers of his line) or a shared contact (contactId).
/// </summary>
public class DataContactCompany
{
    public string userId;
    public string contactId;
    public string civility;
    public string firstname;
    public string lastname;
    public string company;
    public string mail;
    public string mobile;
    public string telephone;
    public string telephoneOther;
    public string e164;
    public string s164;
    public string fax;
    public string address;
    public string postalcode;
    public string city;
    public string url;
    public string description;
    public bool shared;

    public string GetId() => string.IsNullOrEmpty(userId) ? contactId : userId;

    public string GetTelephoneNumber() => !string.IsNullOrWhiteSpace(telephone) ? telephone : e164;
}
