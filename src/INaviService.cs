/*
 * Account and tracker operations: login, registration, logout, password change and account data,
 * plus tracker geo points, check points, settings, info, events, and adding a system by IMEI.
 * Every call returns an NOpResult, which carries a typed value for the calls that return data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MagnuM
{
    public interface INaviService
    {
        Task<NOpResult> LoginAsync(string login, string password);
		/// <summary>
		/// A single call that takes one login and password pair, for either logging in or
		/// registering.
		/// </summary>
		Task<NOpResult> LoginOrRegistrationAsync(string login, string password);
        Task<NOpResult> LogOutAsync();

        Task<NOpResult> RegistrationAsync(string userName, string password);
        Task<NOpResult> ChangePasswordAsync(string oldpassword, string password);

        Task<NOpResult<Account>> GetAccountAsync();

        /// <summary>
        /// The range bounds From and to are passed as strings, so their format is set by the
        /// implementation.
        /// </summary>
        Task<NOpResult<List<string>>> GetHourCheckPointAsync(string skey, string From, string to);

        Task<NOpResult<List<GpsPoint>>> GetGeoInfoAsync(string skey, string From, string to);

		Task<NOpResult<TrackerSettings>> GetTrackerSettingsAsync(string skey);

        /// <summary>
        /// Setting changes are passed as a string-to-string dictionary together with skey.
        /// </summary>
        Task<NOpResult> EditTrackerSettingsAsync(Dictionary<string, string> queue, string skey);

		Task<NOpResult<TrackerInfo>> GetTrackerInfoAsync(string skey);

        Task<NOpResult> AddSystemAsync(string imei);

        Task<NOpResult<List<TrackerEvent>>> GetTrackerEventAsync(string skey);
    }
}
