using Xunit;
using static jalnorel.WindowsApi;

namespace jalnorel.Tests;

public class WindowsApiTests : PlatformTest
{
    /// <summary>Bruno (a line alice administrates) calls alice; the call rings on her line.</summary>
    private async Task<CallInfo> BrunoCallsAsync()
    {
        Api.RcDial("1002", "1001");
        CallInfo call = (await NextMyCalls(CallInfo.State.RINGING)).Single();
        Assert.Equal(("+33144556602", "Bruno Petit", true), (call.otherInfoNumber, call.otherInfoName, call.otherInfoIscaller));
        return call;
    }

    /// <summary>
    /// The call is answered, so after it ends it sits in the history as not missed, and asking for
    /// the line's calls again gives an empty list.
    /// </summary>
    [Fact]
    public async Task IncomingCall_IsAnsweredHeldRetrievedAndHungUp()
    {
        CallInfo call = await BrunoCallsAsync();
        Api.RcAnswer(Api.LineInfo.line_id_select);
        await NextMyCalls(CallInfo.State.ACTIVE);
        Api.RcHold(Api.LineInfo.line_id_select, call.callId);
        await NextMyCalls(CallInfo.State.HOLDING);
        Api.RcRetrieve(Api.LineInfo.line_id_select, call.callId);
        await NextMyCalls(CallInfo.State.ACTIVE);
        Api.RcHangup(Api.LineInfo.line_id_select, call.callId);
        await NextMyCalls(CallInfo.State.DISCONNECTED);

        await Api.Mqtt.RcGetCallInfoAsync(Api.Mqtt.LineId);
        Assert.Empty(await Next(MyCalls, _ => true));
        Assert.False(Api.WebServices.GetIncomingCall().data.Last().missed);
    }

    /// <summary>
    /// No one answers by hand: the test waits for the outside party's side to turn ACTIVE, then
    /// hangs up with the prefixed line id 0I1001.
    /// </summary>
    [Fact]
    public async Task Dial_ToAnOutsideNumber_IsAnsweredThenGoesToTheHistory()
    {
        Api.RcDial("1001", "+33612000009");
        CallInfo call = (await NextMyCalls(CallInfo.State.ALERTING)).Single();
        Assert.Equal(("+33612000009", true), (call.otherInfoNumber, call.myInfoIscaller));
        await NextMyCalls(CallInfo.State.ACTIVE);
        Api.RcHangup("0I1001", call.callId);
        await NextMyCalls(CallInfo.State.DISCONNECTED);
        Assert.Equal("+33612000009", Api.WebServices.GetOutgoingCall().data.Last().number);
    }

    /// <summary>
    /// Bruno's leg has its own callId, so the test subscribes to his line and asks for its calls to
    /// learn it. Hanging up that leg ends alice's ringing call, which gives a callmissed notice and
    /// a missed entry in her history.
    /// </summary>
    [Fact]
    public async Task CallerHangingUpWhileRinging_GivesAMissedCallNotice()
    {
        await BrunoCallsAsync();
        await SubscribeAsync("0I1002");
        await Api.Mqtt.RcGetCallInfoAsync("1002");
        CallInfo brunoLeg = (await Next(Supervised, s => s.LineId == "0I1002" && s.Calls.Length == 1)).Calls.Single();

        Api.RcHangup("1002", brunoLeg.callId);
        await NextMyCalls(CallInfo.State.DISCONNECTED);
        InfoInformation notice = await Next(Notices, _ => true);
        Assert.Equal(("callmissed", "+33144556602", "Bruno Petit"), (notice.typeEvent, notice.numberEvent, notice.alphaEvent));
        Assert.True(Api.WebServices.GetIncomingCall().data.Last().missed);
    }

    [Fact]
    public async Task Divert_ToVoicemailOrToAnotherLine()
    {
        CallInfo call = await BrunoCallsAsync();
        Api.RcDivert("1001", call.callId.ToString(), "");
        await NextMyCalls(CallInfo.State.DISCONNECTED);
        InfoInformation notice = await Next(Notices, _ => true);
        Assert.Equal(("mevo", 2, 20, "+33144556602"), (notice.typeEvent, notice.nbNew, notice.nbQuota, notice.fromEvent));
        Assert.Equal(2, Api.WebServices.GetMevo().messages.Count);

        call = await BrunoCallsAsync();
        await SubscribeAsync("0W2001");
        Api.RcDivert("1001", call.callId.ToString(), "6620");
        await NextMyCalls(CallInfo.State.DISCONNECTED);
        (CallInfo[] calls, _) = await Next(Supervised, s => s.LineId == "0W2001" && s.Calls.Any(c => c.callId == call.callId));
        Assert.Equal(CallInfo.State.RINGING, calls.Single(c => c.callId == call.callId).state);
    }

    /// <summary>
    /// Bruno's call to the fax number gives alice a fax notice with one new fax from his number,
    /// and the fax shows in her incoming faxes.
    /// </summary>
    [Fact]
    public async Task CallToTheFaxNumber_GivesAFaxNotice()
    {
        Api.RcDial("1002", "+33144556699");
        InfoInformation notice = await Next(Notices, _ => true);
        Assert.Equal(("fax", 1, "+33144556602"), (notice.typeEvent, notice.nbNew, notice.fromEvent));
        Assert.Equal("+33144556602", Api.WebServices.GetIncomingFax().data.Last().number);
    }

    /// <summary>
    /// The supervised line first reports no calls; once 1002 dials out, its one call shows as
    /// ALERTING.
    /// </summary>
    [Fact]
    public async Task SupervisedLine_HandsOnItsCalls()
    {
        await SubscribeAsync("0I1002");
        await Api.Mqtt.RcGetCallInfoAsync("0I1002");
        Assert.Empty((await Next(Supervised, s => s.LineId == "0I1002")).Calls);

        Api.RcDial("1002", "+33612000009");
        (CallInfo[] calls, _) = await Next(Supervised, s => s.LineId == "0I1002" && s.Calls.Length == 1);
        Assert.Equal(CallInfo.State.ALERTING, calls.Single().state);
    }

    /// <summary>
    /// The seed holds one call waiting on queue 2001. Transferring it to alice's line ends it on
    /// the queue and makes it ring on her line with the same caller.
    /// </summary>
    [Fact]
    public async Task WaitingCall_IsPickedUpFromTheQueue()
    {
        await SubscribeAsync("0W2001");
        await Api.Mqtt.RcGetCallInfoAsync(Api.GetExternalId("2001"));
        CallInfo waiting = (await Next(Supervised, s => s.LineId == "0W2001")).Calls.Single();
        Assert.Equal(("+33612000001", CallInfo.State.RINGING), (waiting.otherInfoNumber, waiting.state));

        Api.RcSSTransfer("2001", waiting.callId, Api.Mqtt.LineId);
        Assert.Equal(CallInfo.State.DISCONNECTED, (await Next(Supervised, s => s.LineId == "0W2001")).Calls.Single().state);
        Assert.Equal("+33612000001", (await NextMyCalls(CallInfo.State.RINGING)).Single().otherInfoNumber);
    }

    [Fact]
    public async Task CurrentCall_IsParkedThenTransferredOntoAParkedCall()
    {
        Api.RcDial("1001", "+33612000009");
        CallInfo call = (await NextMyCalls(CallInfo.State.ACTIVE)).Single();
        await SubscribeAsync("0W2002");
        await Api.Mqtt.RcGetCallInfoAsync("2002");
        await Next(Supervised, s => s.LineId == "0W2002");

        Api.RcSSTransfer(Api.Mqtt.LineId, call.callId, "2002");
        await NextMyCalls(CallInfo.State.DISCONNECTED);
        CallInfo[] parked = (await Next(Supervised, s => s.LineId == "0W2002" && s.Calls.Length == 2)).Calls;
        Assert.Equal(CallInfo.State.HOLDING, parked.Single(c => c.callId == call.callId).state);

        Api.RcTransfer("2002", call.callId, parked.Single(c => c.callId != call.callId).callId);
        await Next(Supervised, s => s.LineId == "0W2002" && s.Calls.Length == 1 && s.Calls[0].state == CallInfo.State.DISCONNECTED);
        await Api.Mqtt.RcGetCallInfoAsync("2002");
        Assert.Empty((await Next(Supervised, s => s.LineId == "0W2002")).Calls);
    }

    /// <summary>
    /// Disposing the platform stops its MQTT broker, which the API reports as false. Restarting it
    /// on the same ports brings true back, and a new call shows that line events flow again.
    /// </summary>
    [Fact]
    public async Task ServerGone_IsReportedThenTheConnectionComesBack()
    {
        await Platform.DisposeAsync();
        Assert.False(await Next(Connection, _ => true));
        Assert.False(Api.IsConnected());

        await StartPlatformAsync();
        Assert.True(await Next(Connection, _ => true));
        Assert.True(Api.IsConnected());
        await BrunoCallsAsync();
    }
}
