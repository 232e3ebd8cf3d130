/*
 * Talks to Zoho PhoneBridge: it gets an OAuth token through the device flow, keeps that token
 * renewed, switches the integration and call control on or off, and reports call state changes to
 * the CRM. RunPhonebridgeAsync requests a device code and keeps it in memory. Each tick of
 * TimerRefreshZoho calls RefreshValidateZoho, which polls for the token while that code is pending
 * and otherwise uses the refresh token. Tokens are read from and written to the registry, while
 * endpoints and client credentials come from user settings. Accounts posts to the accounts service
 * and PhoneBridge calls the API with the stored access token; both log failures instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using jalnorel;
using Newtonsoft.Json.Linq;
using Softphone.Sources.Calls;
using CallInfo = jalnorel.WindowsApi.CallInfo;

namespace softphone.Sources
{
    /// <summary>
    /// Zoho PhoneBridge : l'autorisation de l'appareil (OAuth), l'intégration, et la notification des appels au CRM.
    /// Les adresses et l'identifiant client sont des réglages (user_param zoho_*) ; les jetons sont au registre.
    /// </summary>
    public class Zoho
    {
        /// <summary>
        /// The single instance is created lazily, and the private constructor keeps other instances
        /// from being made.
        /// </summary>
        private static readonly Lazy<Zoho> _inst = new Lazy<Zoho>(() => new Zoho());
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(Zoho)));
        private readonly HttpClient _http = new HttpClient();
        /// <summary>
        /// Device code still waiting for the user to validate it. While it is non-null,
        /// RefreshValidateZoho uses the device-token grant.
        /// </summary>
        private string _deviceCode;

        private Zoho()
        {
            // Each tick obtains or renews the token. The returned value is ignored here because
            // the token is stored in the registry.
            TimerRefreshZoho.Tick += async (sender, e) => await RefreshValidateZoho();
        }

        public static Zoho Inst => _inst.Value;

        /// <summary>Renouvelle le jeton d'accès à intervalle régulier.</summary>
        public DispatcherTimer TimerRefreshZoho { get; } = new DispatcherTimer();

        public void InitializeRefreshZohoTimer()
        {
            // The interval setting is in minutes and is read only here, so a changed setting takes
            // effect on the next call to this method.
            TimerRefreshZoho.Interval = TimeSpan.FromMinutes(Tools.Inst.GetDoubleDB(Tools.table.user_param, "zoho_refresh_minutes"));
            TimerRefreshZoho.Start();
        }

        /// <summary>Demande un code d'appareil ; l'adresse où l'utilisateur le valide est mise au registre (verification_url_zoho).</summary>
        public async Task RunPhonebridgeAsync()
        {
            JObject answer = await Accounts("oauth/v3/device/code", new Dictionary<string, string>
            {
                ["grant_type"] = "device_request",
                ["scope"] = "PhoneBridge.call.ALL,PhoneBridge.zohoone.search",
                ["access_type"] = "offline"
            });
            _deviceCode = (string)answer?["device_code"];
            // Prefers verification_uri_complete, then verification_url, and stores an empty string
            // when neither came back, including when the request failed.
            Tools.Inst.SetRegistry("verification_url_zoho", (string)answer?["verification_uri_complete"] ?? (string)answer?["verification_url"] ?? "");
        }

        /// <summary>Le jeton d'accès : obtenu du code d'appareil validé, sinon renouvelé par le jeton de rafraîchissement.</summary>
        public async Task<string> RefreshValidateZoho()
        {
            string refreshToken = Tools.Inst.GetStrRegistry("refresh_token_zoho");
            // While a device code is pending, this polls the device token endpoint. Until the user
            // validates the code no access token comes back and the code stays, so the next tick
            // polls again.
            JObject answer = await Accounts(_deviceCode != null ? "oauth/v3/device/token" : "oauth/v2/token", _deviceCode != null
                ? new Dictionary<string, string> { ["grant_type"] = "device_token", ["code"] = _deviceCode }
                : new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken });
            string accessToken = (string)answer?["access_token"];
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                // A token ends the device flow, so later calls use the refresh grant.
                _deviceCode = null;
                Tools.Inst.SetRegistry("access_token_zoho", accessToken);
                // Keeps the previous refresh token when the answer does not include one.
                Tools.Inst.SetRegistry("refresh_token_zoho", (string)answer["refresh_token"] ?? refreshToken);
            }
            // The result is null or blank when the request failed or no token was granted, so
            // callers must check it.
            return accessToken;
        }

        public async Task<bool> EnableIntegration() => await PhoneBridge(HttpMethod.Post, "integrate", null);

        /// <summary>
        /// Fire and forget: the task is discarded, so failures only reach the log.
        /// DisableClickToDial works the same way.
        /// </summary>
        public void DisableIntegration() => _ = PhoneBridge(HttpMethod.Delete, "integrate", null);

        public void DisableClickToDial() => _ = PhoneBridge(HttpMethod.Delete, "clicktodial", null);

        public async Task<bool> EnableCallControl() => await PhoneBridge(HttpMethod.Post, "callcontrol", new Dictionary<string, string>
        {
            ["answeruri"] = "softphone://answer",
            ["hungupuri"] = "softphone://hangup"
        });

        /// <summary>Signale au CRM un appel qui sonne, décroché, émis ou raccroché (registre zoho_activate).</summary>
        public void SendCallNotify(SipCall sip, CallInfo call)
        {
            if (!Tools.Inst.GetBoolRegistry("zoho_activate"))
            {
                return;
            }
            // Any other state, such as DISCONNECTED, is reported as hungup.
            string type = call.state switch
            {
                CallInfo.State.RINGING => "received",
                CallInfo.State.ACTIVE => "answered",
                CallInfo.State.ALERTING or CallInfo.State.DIALING => "dialed",
                _ => "hungup"
            };
            // This line's own number is its first E.164 number, or an empty string when the line
            // has none.
            string me = Tools.Inst.LineInfo.e164.Count > 0 ? Tools.Inst.LineInfo.e164[0] : "";
            // From and to swap with the call's direction. For example, an incoming call that is
            // ringing gives type received, from the remote number and to this line's number.
            _ = PhoneBridge(HttpMethod.Post, "callnotify", new Dictionary<string, string>
            {
                ["type"] = type,
                ["callrefid"] = sip.CallId.ToString(),
                ["from"] = sip.isIncomingCall ? sip.RemoteCallerNumber : me,
                ["to"] = sip.isIncomingCall ? me : sip.RemoteCallerNumber
            });
        }

        private async Task<JObject> Accounts(string path, Dictionary<string, string> form)
        {
            // Writes the client credentials into the caller's dictionary itself before posting it.
            form["client_id"] = Tools.Inst.GetStringDB(Tools.table.user_param, "zoho_client_id");
            form["client_secret"] = Tools.Inst.GetStringDB(Tools.table.user_param, "zoho_client_secret");
            try
            {
                HttpResponseMessage response = await _http.PostAsync(Tools.Inst.GetStringDB(Tools.table.user_param, "zoho_accounts_url") + path, new FormUrlEncodedContent(form));
                // The body is parsed whatever the status code, so an error answer comes back as a
                // JObject without access_token. Network errors and bodies that are not JSON are
                // logged and give null.
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                Message.Error("(Zoho::Accounts) " + path, e);
                return null;
            }
        }

        private async Task<bool> PhoneBridge(HttpMethod method, string path, Dictionary<string, string> form)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(method, Tools.Inst.GetStringDB(Tools.table.user_param, "zoho_api_url") + "phonebridge/v3/" + path);
                // Sends whatever access token the registry holds; an expired token shows up only
                // as a failing status.
                request.Headers.Add("Authorization", "Zoho-oauthtoken " + Tools.Inst.GetStrRegistry("access_token_zoho"));
                if (form != null)
                {
                    request.Content = new FormUrlEncodedContent(form);
                }
                HttpResponseMessage response = await _http.SendAsync(request);
                Message.Debug("(Zoho::PhoneBridge) " + method + " " + path + " : " + (int)response.StatusCode);
                // True only for a 2xx status. Exceptions are logged and give false.
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                Message.Error("(Zoho::PhoneBridge) " + path, e);
                return false;
            }
        }
    }
}
