using System.Net;
using jalnorel.WebServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static jalnorel.WindowsApi;

namespace jalnorel.Tests;

public class RestJalnorelTests : PlatformTest
{
    [Fact]
    public void Login_GivesTheUsersLineAndTheLinesHeAdministrates()
    {
        Assert.True(Api.IsConnected());
        Assert.Equal(HttpStatusCode.OK, Api.WebServices.InfoAuth.status);
        Assert.Equal("u1", Api.WebServices.InfoAuth.response.user_id);
        Assert.Equal(("Bridevio", "bridevio"), (Api.Company, Api.ServerJalnorel));
        Assert.Equal(("1001", "0I1001", "Alice Martin"), (Api.LineInfo.line_id_select, Api.LineInfo.full_line_id_select, Api.LineInfo.firstname + " " + Api.LineInfo.lastname));
        Assert.Equal(("+33144556601", "6601"), (Api.LineInfo.e164.First(), Api.LineInfo.s164.First()));
        Assert.Equal("1001", Api.Mqtt.LineId);
        Assert.Equal("1002", Assert.Single(Api.GetAdministratedLinesUserInfo()).line_id_select);
        Assert.Equal("3001", Assert.Single(Api.GetAdministratedLinesGroupInfo()).line_id_select);
        Assert.Equal("2001", Assert.Single(Api.GetQueueLinesRingInfo(), p => p.function == PhoneInfo.eFunction.Ring).line_id_select);
        Assert.Equal("2002", Assert.Single(Api.GetQueueLinesParkInfo(), p => p.function == PhoneInfo.eFunction.Park).line_id_select);
        Assert.Equal("0W2001", Api.GetExternalId("2001"));
        // A server given without a scheme is taken as https.
        Assert.Equal(Uri.UriSchemeHttps, new RestJalnorel("localhost:5080").Server.Scheme);
    }

    [Fact]
    public async Task Login_WithAWrongPassword_IsRefusedWithItsStatus()
    {
        WindowsApi api = new();
        WindowMessage error = await Assert.ThrowsAsync<WindowMessage>(() => api.ConnectAsync(Server, "alice", "wrong"));
        Assert.Equal(HttpStatusCode.Unauthorized, error.Code);
        Assert.False(api.IsConnected());
    }

    /// <summary>
    /// Each patch puts its JSON array in uiStorage, a dictionary serialized as a string, under its
    /// key, here bookmark and supervision, so the test decodes the storage twice to read it back.
    /// </summary>
    [Fact]
    public void StoragePatches_AreReadBackInTheUiStorage()
    {
        Api.WebServices.PatchBookmarkStorage(new List<ContactBookmark> { new("c1", "perso"), new("u2", "user") });
        Api.WebServices.PatchSupervisionStorage(new List<SupervisionData> { new() { id = "b9", label = "", function = "SupWaitQ", @params = "1;1;0;2002" } });

        UserEntity user = Api.WebServices.GetUser();
        Assert.Equal(StatusWebServices.SUCCESS, user.Status);
        Dictionary<string, string> storage = JsonConvert.DeserializeObject<Dictionary<string, string>>(user.data.uiStorage);
        Assert.Equal(new[] { "c1", "u2" }, JsonConvert.DeserializeObject<List<ContactBookmark>>(storage["bookmark"]).Select(b => b.id));
        SupervisionData button = Assert.Single(JsonConvert.DeserializeObject<List<SupervisionData>>(storage["supervision"]));
        // From params "1;1;0;2002", GetParamsBis is expected to drop the last field, giving
        // "1;1;0;", and with an empty label the title is expected to be the params.
        Assert.Equal(("1;1;0;", "1;1;0;2002", "SupWaitQ"), (button.GetParamsBis(), button.GetParams(), button.GetFunction()));
        Assert.Equal("1;1;0;2002", button.GetTitle());
        DataTty softphone = Assert.Single(user.data.Tty);
        Assert.Equal(("CTI", "1001", "6601"), (softphone.model, softphone.lineId, softphone.login));
    }

    [Fact]
    public async Task PersonalContact_IsAddedUpdatedSharedAndDeleted()
    {
        DataContactUser contact = new() { firstname = "Denis", lastname = "Roux", mobile = "+33612000007", shared = true };
        contact.SetAddress("  3 rue Haute ");
        await Api.WebServices.AddContactUser(contact);

        DataContactUser added = Api.WebServices.GetContactUser().data.Single(c => c.firstname == "Denis");
        Assert.False(string.IsNullOrEmpty(added.contactId));
        Assert.Equal("3 rue Haute", added.address);
        DataContactCompany inDirectory = Api.WebServices.GetContactCompany().data.Single(c => c.GetId() == added.contactId);
        Assert.Equal("+33612000007", inDirectory.mobile);

        added.lastname = "Rousseau";
        added.shared = false;
        await Api.WebServices.UpdateContactUser(added);
        Assert.Equal("Rousseau", Api.WebServices.GetContactUser().data.Single(c => c.contactId == added.contactId).lastname);
        Assert.DoesNotContain(Api.WebServices.GetContactCompany().data, c => c.GetId() == added.contactId);

        Api.WebServices.DeleteContactUser(added.contactId);
        Assert.DoesNotContain(Api.WebServices.GetContactUser().data, c => c.contactId == added.contactId);
        Assert.Equal(HttpStatusCode.NotFound, Assert.Throws<WindowMessage>(() => Api.WebServices.DeleteContactUser(added.contactId)).Code);
    }

    /// <summary>
    /// Bruno's directory entry, id u2, is expected to give his line's E.164 number +33144556602 as
    /// its telephone number.
    /// </summary>
    [Fact]
    public void CompanyDirectory_GivesTheLineNumberWhenThereIsNoTelephone()
    {
        DataContactCompany bruno = Api.WebServices.GetContactCompany().data.Single(c => c.GetId() == "u2");
        Assert.Equal("+33144556602", bruno.GetTelephoneNumber());
    }

    /// <summary>
    /// The seed gives two incoming calls, the second missed, one outgoing call of 64, a voicemail
    /// box with quota 20 and one unread message, and one fax each way.
    /// </summary>
    [Fact]
    public void HistoryVoicemailAndFaxes_AreRead()
    {
        List<DataInCall> incoming = Api.WebServices.GetIncomingCall().data;
        Assert.Equal(new[] { false, true }, incoming.Select(c => c.missed));
        Assert.Equal(64, Assert.Single(Api.WebServices.GetOutgoingCall().data).duration);
        Mevo mevo = Api.WebServices.GetMevo();
        Assert.Equal(20, mevo.quota);
        Assert.True(Assert.Single(mevo.messages).unread);
        Assert.Equal(2, Assert.Single(Api.WebServices.GetIncomingFax().data).pages);
        Assert.Equal("+33145000001", Assert.Single(Api.WebServices.GetOutgoingFax().data).number);
    }

    /// <summary>
    /// In the seed the usr section has no forwards, the na section's first destination has a 20
    /// timeout and the busy section's entity data is the plain string DEFAULT.
    /// </summary>
    [Fact]
    public void Forwards_AreReadAndPatched()
    {
        ForwardEntity forward = Api.WebServices.GetForward();
        Assert.Empty(forward.data.usr.forwards);
        Assert.Equal(20, forward.data.na.forwards.First().dests.First().timeout);
        Assert.Equal("DEFAULT", (string)forward.data.busy.forwards.First().dests.First().entity.data);

        DataEntity mobile = new() { type = "USER", data = new DataOfEntityStructure { dest = "GSM", id = "" } };
        List<DataForward> forwards = new() { new DataForward { dests = new List<DataDest> { new() { timeout = -1, entity = mobile } } } };
        Api.WebServices.PatchForward(new ForwardEntityFormated { userId = "", forwardType = "usr", forwards = forwards });

        // Read back, the entity data comes as a JObject, so the dest field is read by key.
        DataEntity read = Api.WebServices.GetForward().data.usr.forwards.Single().dests.Single().entity;
        Assert.Equal("USER", read.type);
        Assert.Equal("GSM", (string)((JObject)read.data)["dest"]);
        WindowMessage error = Assert.Throws<WindowMessage>(() => Api.WebServices.PatchForward(new ForwardEntityFormated { forwardType = "all", forwards = forwards }));
        Assert.Equal(HttpStatusCode.BadRequest, error.Code);
    }
}
