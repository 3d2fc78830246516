/*
 * Connection states an alarm system reports, including the case of having no client.
 */
namespace MagnuM
{
    public enum EAlarmSystemConnectionState
    {
        Connecting,
        Connected,
        NoClient,
        Disconected
    }
}
