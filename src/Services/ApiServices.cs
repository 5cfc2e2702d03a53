/*
 * Wraps the device cloud's REST calls as one async method each, all sharing a single static
 * HttpClient. LoginAsync obtains an access token through IdentityModel's password grant and
 * returns it with its lifetime. The other calls take that token back as an argument. Each call
 * builds its URL from the base address, escaping ids and names with E, and passes it to DoAsync or
 * SendAsync. Those attach the bearer token, send any body as JSON, and turn a non-success status
 * into an Exception whose message is the status name or, for a few calls, the server's text.
 * Callers catch these exceptions and turn them into display text with ParseException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using alraBex.Helpers;
using alraBex.ViewModels;
using alraBex.Views;
using IdentityModel.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace alraBex.Services
{
    /// <summary>
    /// REST client of the device cloud (paths and bodies: stubs/DeviceCloud/Endpoints.cs). A failed call throws
    /// Exception(StatusCode name), e.g. "Unauthorized" or "Forbidden", which the callers compare;
    /// login, register and create-device throw the server's message text instead.
    /// </summary>
    public class ApiServices
    {
        /// <summary>
        /// The field is static, so every ApiServices instance shares this one client and its
        /// connections. The token is set on each request message, never on the client, so calls
        /// made with different tokens cannot leak headers into each other.
        /// </summary>
        static readonly HttpClient Client = new HttpClient();

        static string Api => Constants.BaseApiAddress + "/api";
        /// <summary>
        /// Escapes a value as one path segment, with null becoming the empty string. For example, a
        /// configuration name "My config/1" becomes "My%20config%2F1", so it cannot add or split
        /// path segments.
        /// </summary>
        static string E(string name) => Uri.EscapeDataString(name ?? string.Empty);
        /// <summary>
        /// For example, deviceId "AB 12" gives Api + "/Devices/AB%2012"; a null id gives a URL
        /// ending in "/Devices/".
        /// </summary>
        static string Dev(string deviceId) => Api + "/Devices/" + E(deviceId);

        #region Account
        /// <summary>
        /// Sends the client id in the form body with no secret and bypasses SendAsync, so its
        /// failures do not follow the status-name rule. The result is the access token paired with
        /// its lifetime in seconds, as the token endpoint sent it.
        /// </summary>
        public async Task<Tuple<string, int>> LoginAsync(string username, string password)
        {
            var tokenResponse = await Client.RequestPasswordTokenAsync(new PasswordTokenRequest
            {
                Address = Constants.BaseApiAddress + "/connect/token",
                ClientId = "alraBex",
                ClientCredentialStyle = ClientCredentialStyle.PostBody,
                UserName = username,
                Password = password
            });
            // The description is preferred and the short error code (for example "invalid_grant")
            // is the fallback. Either way this is a plain Exception, so ParseException gives it
            // the resource text, not the connection text.
            if (tokenResponse.IsError)
                throw new Exception(tokenResponse.ErrorDescription ?? tokenResponse.Error);
            return Tuple.Create(tokenResponse.AccessToken, tokenResponse.ExpiresIn);
        }

        /// <summary>
        /// Goes to Constants.RegisterAddress rather than under /api and carries no token.
        /// serverMessage is true, so a rejected form surfaces the server's reason instead of
        /// "BadRequest".
        /// </summary>
        public Task<bool> RegisterAsync(string email, string password, string confirmPassword) =>
            DoAsync(HttpMethod.Post, Constants.RegisterAddress, null, new { Email = email, Password = password, ConfirmPassword = confirmPassword }, true);

        /// <summary>False for an address the server does not know (404), so the page shows its own failure text.</summary>
        public async Task<bool> ResetPassword(string email)
        {
            // The filter matches only the message "NotFound", which is the name SendAsync throws
            // for a 404 because serverMessage is off. Any other failure, including a lost
            // connection, still propagates to the caller.
            try { return await DoAsync(HttpMethod.Post, Api + "/Account/ResetPassword", null, new { Email = email }); }
            catch (Exception ex) when (ex.Message == System.Net.HttpStatusCode.NotFound.ToString()) { return false; }
        }

        /// <summary>
        /// Without serverMessage, a rejected old password reaches the caller only as a status name,
        /// for example "BadRequest".
        /// </summary>
        public Task<bool> ChangePassword(string currentPassword, string newPassword, string token) =>
            DoAsync(HttpMethod.Post, Api + "/Account/ChangePassword", token, new { OldPassword = currentPassword, NewPassword = newPassword });

        public Task<bool> DeleteAccount(string token) => DoAsync(HttpMethod.Delete, Api + "/Account", token);

        /// <summary>
        /// An empty answer body yields null rather than an empty list (see the last line of
        /// SendAsync).
        /// </summary>
        public Task<List<string>> GetUserRoleList(string token) => SendAsync<List<string>>(HttpMethod.Get, Api + "/Account/Roles", token);
        #endregion

        #region Devices and users
        /// <summary>
        /// serverMessage is true, so validation text from the server (such as a bad id or name)
        /// reaches the page instead of the status name.
        /// </summary>
        public Task<bool> CreateDevice(string deviceId, string deviceName, string token) =>
            DoAsync(HttpMethod.Post, Api + "/UserDevices", token, new { DeviceId = deviceId, DeviceName = deviceName }, true);

        public Task<bool> EditDevice(string deviceId, string deviceName, string token) =>
            DoAsync(HttpMethod.Put, Api + "/UserDevices/" + E(deviceId) + "/Name", token, new { DeviceName = deviceName });

        public Task<bool> SetTimeZone(string deviceId, string timeZoneId, string token) =>
            DoAsync(HttpMethod.Put, Api + "/UserDevices/" + E(deviceId) + "/TimeZone", token, new { TimeZoneId = timeZoneId });

        public Task<bool> DeleteDevice(string deviceId, string token) => DoAsync(HttpMethod.Delete, Api + "/UserDevices/" + E(deviceId), token);

        public Task<bool> ResendRequest(string deviceId, string token) => DoAsync(HttpMethod.Post, Api + "/UserDevices/" + E(deviceId) + "/ResendRequest", token);

        /// <summary>
        /// The device goes in the path, and the link that should become owner goes in the body as
        /// UserDeviceId.
        /// </summary>
        public Task<bool> SetOwnerAsync(string deviceId, string userDeviceId, string token) =>
            DoAsync(HttpMethod.Put, Dev(deviceId) + "/Owner", token, new { UserDeviceId = userDeviceId });

        public Task<IList<UserDevice>> GetUserDeviceListAsync(string token) => SendAsync<IList<UserDevice>>(HttpMethod.Get, Api + "/UserDevices", token);

        public Task<List<DeviceAdminViewModel>> GetDeviceAdminListAsync(string token) => SendAsync<List<DeviceAdminViewModel>>(HttpMethod.Get, Api + "/DeviceAdmin", token);

        public Task<List<DeviceUser>> GetDeviceUserListAsync(string token, string deviceId) => SendAsync<List<DeviceUser>>(HttpMethod.Get, Dev(deviceId) + "/Users", token);

        /// <summary>
        /// Returns the parsed answer object as it is, so an outcome the server reports inside a
        /// success response is left for the caller to read. Only a non-success status throws.
        /// </summary>
        public Task<JObject> AddDeviceUserAsync(string deviceId, string email, string deviceName, string token) =>
            SendAsync<JObject>(HttpMethod.Post, Dev(deviceId) + "/Users", token, new { Email = email, DeviceName = deviceName });

        public Task<bool> ConfirmUserAsync(string deviceId, string userDeviceId, string token) =>
            DoAsync(HttpMethod.Post, Dev(deviceId) + "/Users/" + E(userDeviceId) + "/Confirm", token);

        public Task<bool> RevokeUserAccessAsync(string deviceId, string userDeviceId, string token) =>
            DoAsync(HttpMethod.Post, Dev(deviceId) + "/Users/" + E(userDeviceId) + "/Revoke", token);

        /// <summary>
        /// This route is keyed by the link's userDeviceId, not a device id, and the flag comes
        /// first in the argument list.
        /// </summary>
        public Task<bool> SetServiceMenuAccessAsync(bool allow, string userDeviceId, string token) =>
            DoAsync(HttpMethod.Put, Api + "/UserDevices/" + E(userDeviceId) + "/ServiceAccess", token, new { Allow = allow });

        public Task<bool> RequestServiceMenuAccessAsync(string deviceId, string token) => DoAsync(HttpMethod.Post, Dev(deviceId) + "/ServiceAccessRequest", token);
        #endregion

        #region Live control
        public Task<bool> SetTemperatureAsync(string deviceId, float newValue, TemperatureTypeEnum tempType, string token) =>
            DoAsync(HttpMethod.Put, Dev(deviceId) + "/Temperature", token, new { Value = newValue, Type = tempType });

        /// <summary>
        /// A byte serializes as a plain JSON number in 0..255, under the key Value like the other
        /// live-control setters.
        /// </summary>
        public Task<bool> SetMaxPowerAsync(string deviceId, byte power, string token) => DoAsync(HttpMethod.Put, Dev(deviceId) + "/MaxPower", token, new { Value = power });

        public Task<bool> SetLogicPowerAsync(string deviceId, byte logicPower, string token) => DoAsync(HttpMethod.Put, Dev(deviceId) + "/LogicPower", token, new { Value = logicPower });

        public Task<bool> SetHeatingModeAsync(string deviceId, HeatingModeEnum mode, string token) => DoAsync(HttpMethod.Put, Dev(deviceId) + "/HeatingMode", token, new { Value = mode });

        public Task<bool> SetModeVolticAsync(string deviceId, byte mode, string token) => DoAsync(HttpMethod.Put, Dev(deviceId) + "/Mode", token, new { Value = mode });
        #endregion

        #region Weekly programs
        public Task<IList<WeeklyProgram>> GetWeeklyProgramListAsync(string deviceId, string token) => SendAsync<IList<WeeklyProgram>>(HttpMethod.Get, Dev(deviceId) + "/WeeklyPrograms", token);

        /// <summary>
        /// program.Number is concatenated into the path and the whole program object is the body. A
        /// null program throws NullReferenceException before any request is sent.
        /// </summary>
        public Task<bool> SetWeeklyProgramAsync(string deviceId, WeeklyProgram program, string token) =>
            DoAsync(HttpMethod.Put, Dev(deviceId) + "/WeeklyPrograms/" + program.Number, token, program);
        #endregion

        #region Service parameters and configurations
        public Task<IList<ServiceParameterEnum>> GetServiceParameterEnumListAsync(string token) =>
            SendAsync<IList<ServiceParameterEnum>>(HttpMethod.Get, Api + "/ServiceParameterEnums", token);

        public Task<IList<ServiceParameter>> GetServiceParameterListAsync(string deviceId, string token) =>
            SendAsync<IList<ServiceParameter>>(HttpMethod.Get, Dev(deviceId) + "/Parameters", token);

        /// <summary>
        /// The path key is parameter.confIdx and the body is the whole parameter, so a null
        /// parameter fails before sending.
        /// </summary>
        public Task<bool> SetParameterAsync(string deviceId, ServiceParameter parameter, string token) =>
            DoAsync(HttpMethod.Put, Dev(deviceId) + "/Parameters/" + parameter.confIdx, token, parameter);

        public Task<List<string>> GetSavedParameterListAsync(string deviceId, string token) => SendAsync<List<string>>(HttpMethod.Get, Dev(deviceId) + "/Configurations", token);

        public Task<IList<ServiceParameter>> GetSavedServiceParameterListAsync(string deviceId, string paramCollectionName, string token) =>
            SendAsync<IList<ServiceParameter>>(HttpMethod.Get, Dev(deviceId) + "/Configurations/" + E(paramCollectionName), token);

        /// <summary>
        /// The device id travels inside the ParametersToSave body, not in the path.
        /// </summary>
        public Task<JObject> SaveServiceParameterCollectionAsync(ParametersToSave parameters, string token) =>
            SendAsync<JObject>(HttpMethod.Post, Api + "/Configurations", token, parameters);

        /// <summary>
        /// A POST with no body; the answer object is handed back unread, as with
        /// AddDeviceUserAsync.
        /// </summary>
        public Task<JObject> LoadServiceParameterCollectionAsync(string deviceId, string collectionName, string token) =>
            SendAsync<JObject>(HttpMethod.Post, Dev(deviceId) + "/Configurations/" + E(collectionName) + "/Load", token);

        public Task<bool> DeleteServiceParameterCollectionAsync(string deviceId, string collectionName, string token) =>
            DoAsync(HttpMethod.Delete, Dev(deviceId) + "/Configurations/" + E(collectionName), token);
        #endregion

        #region Records, sensor data, firmware, statistics
        public Task<IList<SollaVioRecord>> GetServiceSollaVioRecordListAsync(string deviceId, string token) =>
            SendAsync<IList<SollaVioRecord>>(HttpMethod.Get, Dev(deviceId) + "/Records", token);

        public Task<IList<InfoDetailViewModel>> GetInfoDetailListAsync(string deviceId, string token) =>
            SendAsync<IList<InfoDetailViewModel>>(HttpMethod.Get, Dev(deviceId) + "/InfoDetails", token);

        /// <summary>
        /// Takes token before deviceId, like GetDeviceUserListAsync. Both are strings, so a swapped
        /// call still compiles.
        /// </summary>
        public Task<List<FirmwareUpdate>> GetFirmwareUpdateListAsync(string token, string deviceId) => SendAsync<List<FirmwareUpdate>>(HttpMethod.Get, Dev(deviceId) + "/Firmware", token);

        /// <summary>
        /// moduleType is escaped as a path segment, like the other names.
        /// </summary>
        public Task<bool> RequestFirmwareUpdateAsync(string deviceId, string moduleType, string token) => DoAsync(HttpMethod.Post, Dev(deviceId) + "/Firmware/" + E(moduleType), token);

        /// <summary>
        /// Each range has its own path; the SollaVio statistics below offer only Day and Month.
        /// </summary>
        public Task<IList<VolticLog>> GetVolticDayUsageStatisticsAsync(string deviceId, string token) => SendAsync<IList<VolticLog>>(HttpMethod.Get, Dev(deviceId) + "/Statistics/Voltic/Day", token);

        public Task<IList<VolticLog>> GetVolticMonthUsageStatisticsAsync(string deviceId, string token) => SendAsync<IList<VolticLog>>(HttpMethod.Get, Dev(deviceId) + "/Statistics/Voltic/Month", token);

        public Task<IList<VolticLog>> GetVolticYearUsageStatisticsAsync(string deviceId, string token) => SendAsync<IList<VolticLog>>(HttpMethod.Get, Dev(deviceId) + "/Statistics/Voltic/Year", token);

        public Task<IList<SollaVioLog>> GetSollaVioDayUsageStatisticsAsync(string deviceId, string token) => SendAsync<IList<SollaVioLog>>(HttpMethod.Get, Dev(deviceId) + "/Statistics/SollaVio/Day", token);

        public Task<IList<SollaVioLog>> GetSollaVioMonthUsageStatisticsAsync(string deviceId, string token) => SendAsync<IList<SollaVioLog>>(HttpMethod.Get, Dev(deviceId) + "/Statistics/SollaVio/Month", token);
        #endregion

        /// <summary>
        /// Display text for an exception of these calls: a short text when the server could not be
        /// reached, otherwise the message (a status name or server text) through the resources.
        /// </summary>
        public static string ParseException(Exception ex)
        {
            // HttpClient throws HttpRequestException when the server cannot be reached, and
            // TaskCanceledException when its Timeout elapses (100 seconds unless changed).
            if (ex is HttpRequestException || ex is TaskCanceledException)
                return ResourceHelper.GetText("Cannot connect to the server");
            // Everything else is passed by its Message. That includes status names such as
            // "Unauthorized", server texts, and Json.NET errors from reading an unexpected body.
            return ResourceHelper.GetText(ex.Message);
        }

        /// <summary>
        /// Never returns false: success gives true and every failure is an exception.
        /// ResetPassword's false is the only other result these bool methods can give.
        /// </summary>
        async Task<bool> DoAsync(HttpMethod method, string url, string token, object body = null, bool serverMessage = false)
        {
            // Reads the answer as JToken only to reuse the status check. A success body that is
            // not empty must still be valid JSON, or JsonConvert throws and the call fails.
            await SendAsync<JToken>(method, url, token, body, serverMessage);
            return true;
        }

        /// <summary>
        /// Sends one request and returns the answer body read as T (default for an empty body). A
        /// non-success status throws its name, or with serverMessage the body's "message" text.
        /// </summary>
        async Task<T> SendAsync<T>(HttpMethod method, string url, string token, object body = null, bool serverMessage = false)
        {
            // The using blocks dispose both the request and the response after the body has been
            // read.
            using (var request = new HttpRequestMessage(method, url))
            {
                // A null token sends no Authorization header; register and reset password go out
                // this way.
                if (token != null)
                    request.SetBearerToken(token);
                // Json.NET's default settings keep the C# property names. For example, new { Email
                // = email } becomes {"Email":"..."}.
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                // The default completion option buffers the whole answer before returning, so the
                // ReadAsStringAsync call below does not wait on the network again.
                using (var response = await Client.SendAsync(request))
                {
                    // Read before the status check so that the error branch can look for a
                    // message.
                    string text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        // Trace: a 400 with body {"message":"Email already registered"} and
                        // serverMessage on gives that text. A body that is not a JSON object makes
                        // JObject.Parse throw a JsonException, which is swallowed, giving
                        // "BadRequest". A missing or empty "message" also falls back to the status
                        // name.
                        string message = null;
                        if (serverMessage)
                            try { message = JObject.Parse(text)["message"]?.ToString(); } catch (JsonException) { }
                        throw new Exception(string.IsNullOrEmpty(message) ? response.StatusCode.ToString() : message);
                    }
                    // An empty or whitespace body gives default(T), which is null for every type
                    // used here. A body of literal null also deserializes to null.
                    return string.IsNullOrWhiteSpace(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
                }
            }
        }
    }
}
