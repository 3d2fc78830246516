/*
 * Exposes each UI string as a static property that looks up a resource of the same name each time
 * it is read. All lookups go through GetText, which uses one ResourceManager for the whole app
 * together with the current UI culture. When nothing is found, the key itself comes back, so a
 * missing entry shows its property name instead of failing. Every property passes nameof of
 * itself, so renaming a property changes the key it reads.
 */
using System.Globalization;
using System.Resources;

namespace MagnuM.Core
{
    /// <summary>
    /// The UI strings, read from AppResources.resx in the current UI culture.
    /// </summary>
    public static class AppResources
    {
        /// <summary>
        /// ResourceManager(Type) looks for resources named after the full name of the type in its
        /// assembly, so the resx must be embedded as MagnuM.Core.AppResources.
        /// </summary>
        private static readonly ResourceManager s_resourceManager = new ResourceManager(typeof(AppResources));

        /// <summary>
        /// The string of the given key; the key itself when there is none.
        /// </summary>
        public static string GetText(string key)
        {
            // CurrentUICulture is read on every call, so a change of UI culture shows on the next
            // read. As an example, a key "Yes" with no entry is shown as "Yes".
            return s_resourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }

        /// <summary>
        /// Every property below has this shape, and nameof makes the key exactly the property name,
        /// so the resx entry must carry that same spelling.
        /// </summary>
        public static string AccLow { get { return GetText(nameof(AccLow)); } }
        public static string AccOff { get { return GetText(nameof(AccOff)); } }
        public static string AccOn { get { return GetText(nameof(AccOn)); } }
        public static string AddChannel1 { get { return GetText(nameof(AddChannel1)); } }
        public static string AddChannel2 { get { return GetText(nameof(AddChannel2)); } }
        public static string AdditionalSensor { get { return GetText(nameof(AdditionalSensor)); } }
        public static string AdminNumber { get { return GetText(nameof(AdminNumber)); } }
        public static string AhjOff { get { return GetText(nameof(AhjOff)); } }
        public static string AhjOn { get { return GetText(nameof(AhjOn)); } }
        public static string Alarm { get { return GetText(nameof(Alarm)); } }
        public static string AlarmDistantion { get { return GetText(nameof(AlarmDistantion)); } }
        public static string AlarmSystemIMEILbl { get { return GetText(nameof(AlarmSystemIMEILbl)); } }
        public static string AlarmSystemNameLbl { get { return GetText(nameof(AlarmSystemNameLbl)); } }
        public static string AlarmSystemSecretCodeLbl { get { return GetText(nameof(AlarmSystemSecretCodeLbl)); } }
        /// <summary>
        /// Label of the AutoConnect switch in AppSettingsPage.
        /// </summary>
        public static string AutoConnect { get { return GetText(nameof(AutoConnect)); } }
        /// <summary>
        /// Format string that BalanceLevelView fills with the float balance as its only argument.
        /// </summary>
        public static string BalanceLevelFormat { get { return GetText(nameof(BalanceLevelFormat)); } }
        /// <summary>
        /// Format string that BateryLevelView fills with the integer EnergyLevel as its only
        /// argument.
        /// </summary>
        public static string BatteryLevelFormat { get { return GetText(nameof(BatteryLevelFormat)); } }
        public static string Back { get { return GetText(nameof(Back)); } }
        public static string BlockCommandSubText { get { return GetText(nameof(BlockCommandSubText)); } }
        public static string Brake { get { return GetText(nameof(Brake)); } }
        public static string CancelAutoSetProtection { get { return GetText(nameof(CancelAutoSetProtection)); } }
        public static string CancelBtn { get { return GetText(nameof(CancelBtn)); } }
        public static string CheckBalanceNumber { get { return GetText(nameof(CheckBalanceNumber)); } }
        public static string Code { get { return GetText(nameof(Code)); } }
        public static string Cofr_1 { get { return GetText(nameof(Cofr_1)); } }
        public static string Cofr_2 { get { return GetText(nameof(Cofr_2)); } }
        public static string Connecting { get { return GetText(nameof(Connecting)); } }
        public static string DemoBtn { get { return GetText(nameof(DemoBtn)); } }
        /// <summary>
        /// Label of the DisableSound switch in AppSettingsPage.
        /// </summary>
        public static string DisableSound { get { return GetText(nameof(DisableSound)); } }
        public static string Engine { get { return GetText(nameof(Engine)); } }
        public static string Enter { get { return GetText(nameof(Enter)); } }
        public static string EnterPasswordLbl { get { return GetText(nameof(EnterPasswordLbl)); } }
        public static string EnterPhone { get { return GetText(nameof(EnterPhone)); } }
        /// <summary>
        /// Title of the alert shown when a connect fails.
        /// </summary>
        public static string Error { get { return GetText(nameof(Error)); } }
        /// <summary>
        /// Alert body for a failed connect whose bridge state is anything other than NoClient.
        /// </summary>
        public static string ErrorCoonectionServer { get { return GetText(nameof(ErrorCoonectionServer)); } }
        public static string ErrorEntryIsEmptyDescription { get { return GetText(nameof(ErrorEntryIsEmptyDescription)); } }
        /// <summary>
        /// Alert body when the bridge ends a connect in the NoClient state.
        /// </summary>
        public static string ErrorWrongCode { get { return GetText(nameof(ErrorWrongCode)); } }
        public static string GSMChannelControl { get { return GetText(nameof(GSMChannelControl)); } }
        public static string GSMProblems { get { return GetText(nameof(GSMProblems)); } }
        public static string Ignition { get { return GetText(nameof(Ignition)); } }
        public static string KickSensor { get { return GetText(nameof(KickSensor)); } }
        public static string LastUpdateLbl { get { return GetText(nameof(LastUpdateLbl)); } }
        public static string LogOut { get { return GetText(nameof(LogOut)); } }
        public static string LogOutQuestion { get { return GetText(nameof(LogOutQuestion)); } }
        public static string MoveAlarmToTopBtn { get { return GetText(nameof(MoveAlarmToTopBtn)); } }
        public static string MovementSensor { get { return GetText(nameof(MovementSensor)); } }
        public static string MovingSensor { get { return GetText(nameof(MovingSensor)); } }
        public static string Name { get { return GetText(nameof(Name)); } }
        public static string NameConected { get { return GetText(nameof(NameConected)); } }
        public static string NewAlarmSystemName { get { return GetText(nameof(NewAlarmSystemName)); } }
        public static string No { get { return GetText(nameof(No)); } }
        public static string NoData { get { return GetText(nameof(NoData)); } }
        public static string OffCommandSubText { get { return GetText(nameof(OffCommandSubText)); } }
        public static string OnCommandSubText { get { return GetText(nameof(OnCommandSubText)); } }
        public static string Password { get { return GetText(nameof(Password)); } }
        public static string PositionChanged { get { return GetText(nameof(PositionChanged)); } }
        public static string ProtectionOff { get { return GetText(nameof(ProtectionOff)); } }
        public static string ProtectionOn { get { return GetText(nameof(ProtectionOn)); } }
        /// <summary>
        /// Text of the toolbar button that closes AppSettingsPage and saves.
        /// </summary>
        public static string ReadyBtn { get { return GetText(nameof(ReadyBtn)); } }
        public static string Registration { get { return GetText(nameof(Registration)); } }
        public static string RemoveAlarmBtn { get { return GetText(nameof(RemoveAlarmBtn)); } }
        /// <summary>
        /// Label text only; the stored flag is AppSettings.SavePassword, which SaveDataAsync checks
        /// before it writes personal codes.
        /// </summary>
        public static string SavePassword { get { return GetText(nameof(SavePassword)); } }
        public static string SensorAhj { get { return GetText(nameof(SensorAhj)); } }
        public static string SensorStep { get { return GetText(nameof(SensorStep)); } }
        public static string SensorZoneMain { get { return GetText(nameof(SensorZoneMain)); } }
        public static string SensorZoneMainWithRunningEngine { get { return GetText(nameof(SensorZoneMainWithRunningEngine)); } }
        public static string SensorZoneWarning { get { return GetText(nameof(SensorZoneWarning)); } }
        public static string ServiceModeOff { get { return GetText(nameof(ServiceModeOff)); } }
        public static string ServiceModeOn { get { return GetText(nameof(ServiceModeOn)); } }
        public static string ServicePhones { get { return GetText(nameof(ServicePhones)); } }
        public static string SettingsAppBtn { get { return GetText(nameof(SettingsAppBtn)); } }
        public static string SettingsHistoryBtn { get { return GetText(nameof(SettingsHistoryBtn)); } }
        public static string SettingsLogOutBtn { get { return GetText(nameof(SettingsLogOutBtn)); } }
        public static string SettingsMoreCommandsBtn { get { return GetText(nameof(SettingsMoreCommandsBtn)); } }
        public static string SettingsPhonesBtn { get { return GetText(nameof(SettingsPhonesBtn)); } }
        public static string SettingsSensorsBtn { get { return GetText(nameof(SettingsSensorsBtn)); } }
        public static string SMSNotifications { get { return GetText(nameof(SMSNotifications)); } }
        public static string TiltSensor { get { return GetText(nameof(TiltSensor)); } }
        public static string UnblockCommandSubText { get { return GetText(nameof(UnblockCommandSubText)); } }
        /// <summary>
        /// Format string that VoltageLevelView fills with the float voltage as its only argument.
        /// </summary>
        public static string VoltageLevelFormat { get { return GetText(nameof(VoltageLevelFormat)); } }
        public static string VoiceNotifications { get { return GetText(nameof(VoiceNotifications)); } }
        public static string Yes { get { return GetText(nameof(Yes)); } }
    }
}
