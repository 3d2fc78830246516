/*
 * Sends every tracking-server call through CallAsync. CallAsync adds the current token as the
 * Authorization header, sends any body as JSON, maps the transport and HTTP outcome to an
 * ENOpResultState, and only then parses the content with the parser the call supplies. The token
 * is set only by a successful login call and cleared by LogOutAsync. LoginAsync also copies it
 * into the connected system's UserNavi and saves that, while LoginOrRegistrationAsync chains
 * login, registration and a second login without saving anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MagnuM.Core.NaviService))]

namespace MagnuM.Core
{
    /// <summary>
    /// Client of the tracking server (JSON over HTTP). The token from the last login goes with
    /// every call. No answer gives ConnectionError, a slow one OpTimeout, a refusal Error.
    /// </summary>
    public class NaviService : INaviService
    {
        private const string ServerUrl = "http://navi-server.example:8083/";
        /// <summary>
        /// Where the tracking user is stored; NaviLoginPage reads and clears the same key.
        /// </summary>
        public const string NaviUserKey = "Navi User";

        /// <summary>
        /// Timeout is in milliseconds, so 5000 means five seconds; a call that runs past it comes
        /// back as OpTimeout. One client serves all calls.
        /// </summary>
        private readonly RestClient m_client = new RestClient(ServerUrl) { Timeout = 5000 };
        /// <summary>
        /// Null before the first login and after logout; while it is null or empty, CallAsync sends
        /// no Authorization header.
        /// </summary>
        private string m_token;

        /// <summary>
        /// Logs in; the login and token become the connected system's tracking user, kept under
        /// "Navi User".
        /// </summary>
        public async Task<NOpResult> LoginAsync(string login, string password)
        {
            var result = await LoginCoreAsync(login, password);
            // The system is looked up after the call, so whichever system is connected at that
            // moment gets the user. With no connected system, the token lives only in m_token and
            // nothing is saved.
            var system = DependencyService.Get<IAlarmSystemsManager>().ConnectedAlarmSystem;
            if (result.State == ENOpResultState.Succes && system != null)
            {
                // A system without a tracking user gets an empty one, whose login and token are
                // overwritten at once.
                system.UserNavi = system.UserNavi ?? new UserNavi(string.Empty, string.Empty);
                system.UserNavi.Login = login;
                system.UserNavi.AccesTocken = m_token;
                // The key is fixed rather than per system, so a later login saved for another
                // system replaces this value.
                await DependencyService.Get<IStorage>().SaveValueAsync(system.UserNavi, NaviUserKey);
            }
            return result;
        }

        private async Task<NOpResult> LoginCoreAsync(string login, string password)
        {
            // On success the "token" field of the JSON object becomes the result and m_token; a
            // failed login leaves any earlier token in place.
            var result = await CallAsync(Method.POST, "login", new { login, password }, content => JsonConvert.DeserializeObject<Dictionary<string, string>>(content)["token"]);
            if (result.State == ENOpResultState.Succes)
                m_token = result.Result;
            return result;
        }

        /// <summary>
        /// Registers the user when the login fails, then logs in.
        /// </summary>
        public async Task<NOpResult> LoginOrRegistrationAsync(string login, string password)
        {
            // Unlike LoginAsync, the logins here store only m_token and save nothing to the
            // connected system.
            var result = await LoginCoreAsync(login, password);
            if (result.State == ENOpResultState.Succes)
                return result;

            var registration = await RegistrationAsync(login, password);
            // Already (HTTP 409) counts as a go-ahead for the second login; any other failed
            // registration is returned as is. For example: login Error, then registration Already,
            // then login Succes gives Succes.
            if (registration.State != ENOpResultState.Succes && registration.State != ENOpResultState.Already)
                return registration;

            return await LoginCoreAsync(login, password);
        }

        public async Task<NOpResult> LogOutAsync()
        {
            var result = await CallAsync<object>(Method.POST, "logout", null, null);
            // The token is cleared whatever the server answered, so later calls go without
            // Authorization even if logout failed.
            m_token = null;
            return result;
        }

        public async Task<NOpResult> RegistrationAsync(string userName, string password)
        {
            // The server's field is "login", which differs from the parameter's name.
            return await CallAsync<object>(Method.POST, "register", new { login = userName, password }, null);
        }

        public async Task<NOpResult> ChangePasswordAsync(string oldpassword, string password)
        {
            return await CallAsync<object>(Method.POST, "password", new { oldpassword, password }, null);
        }

        public Task<NOpResult<Account>> GetAccountAsync()
        {
            return CallAsync(Method.GET, "account", null, JsonConvert.DeserializeObject<Account>);
        }

        public Task<NOpResult<List<string>>> GetHourCheckPointAsync(string skey, string From, string to)
        {
            // skey, From and to are joined into the path and query exactly as given.
            return CallAsync(Method.GET, "trackers/" + skey + "/checkpoints?from=" + From + "&to=" + to, null, JsonConvert.DeserializeObject<List<string>>);
        }

        /// <summary>
        /// The track between two unix times.
        /// </summary>
        public Task<NOpResult<List<GpsPoint>>> GetGeoInfoAsync(string skey, string From, string to)
        {
            // Each track entry is read as a map of strings and turned into a GpsPoint by SetInfo.
            // An entry lacking "lat", "lng" or "lastping" keeps that property at its default, for
            // example a Latitude of 0.
            return CallAsync(Method.GET, "trackers/" + skey + "/track?from=" + From + "&to=" + to, null, content =>
                JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(content).Select(info =>
                {
                    var point = new GpsPoint();
                    point.SetInfo(info);
                    return point;
                }).ToList());
        }

        public Task<NOpResult<TrackerSettings>> GetTrackerSettingsAsync(string skey)
        {
            return CallAsync(Method.GET, "trackers/" + skey + "/settings", null, JsonConvert.DeserializeObject<TrackerSettings>);
        }

        public async Task<NOpResult> EditTrackerSettingsAsync(Dictionary<string, string> queue, string skey)
        {
            // The whole dictionary goes out as one JSON object, key for key.
            return await CallAsync<object>(Method.POST, "trackers/" + skey + "/settings", queue, null);
        }

        public Task<NOpResult<TrackerInfo>> GetTrackerInfoAsync(string skey)
        {
            return CallAsync(Method.GET, "trackers/" + skey, null, JsonConvert.DeserializeObject<TrackerInfo>);
        }

        public async Task<NOpResult> AddSystemAsync(string imei)
        {
            return await CallAsync<object>(Method.POST, "trackers", new { imei }, null);
        }

        public Task<NOpResult<List<TrackerEvent>>> GetTrackerEventAsync(string skey)
        {
            return CallAsync(Method.GET, "trackers/" + skey + "/events", null, content =>
                JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(content)
                    .Select(e => new TrackerEvent(e["time"].ToDouble().UnixToDateTime(), e["text"]))
                    .ToList());
        }

        private async Task<NOpResult<T>> CallAsync<T>(Method method, string resource, object body, Func<string, T> read)
        {
            var request = new RestRequest(resource, method);
            if (!string.IsNullOrEmpty(m_token))
                request.AddHeader("Authorization", m_token);
            if (body != null)
                request.AddJsonBody(body);

            var response = await m_client.ExecuteAsync(request);
            // The order of checks matters: TimedOut must come before the general not-Completed
            // check, which would otherwise report it as ConnectionError. Conflict must come before
            // IsSuccessful, because 409 is not a success code.
            if (response.ResponseStatus == ResponseStatus.TimedOut)
                return new NOpResult<T>(ENOpResultState.OpTimeout, default(T));
            if (response.ResponseStatus != ResponseStatus.Completed)
                return new NOpResult<T>(ENOpResultState.ConnectionError, default(T));
            if (response.StatusCode == HttpStatusCode.Conflict)
                return new NOpResult<T>(ENOpResultState.Already, default(T));
            if (!response.IsSuccessful)
                return new NOpResult<T>(ENOpResultState.Error, default(T));

            // read runs only for a successful response, and an exception it throws leaves through
            // the returned task. Calls that pass null get default(T), which is null for object.
            return new NOpResult<T>(ENOpResultState.Succes, read == null ? default(T) : read(response.Content));
        }
    }
}
