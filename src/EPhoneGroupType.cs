/*
 * Phone group kinds with fixed numbers 0 to 5, so reordering the members keeps their values.
 */
namespace MagnuM
{
    public enum EPhoneGroupType
    {
        VoiceNotification = 0,
        SMSNotification = 1,
        Services = 2,
        GSMChannelControl = 3,
        AdminNumber = 4,
        CheckBalanceNumber = 5
    }
}
