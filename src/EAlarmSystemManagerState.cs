/*
 * States of the alarm systems manager, read through IAlarmSystemsManager.State.
 */
namespace MagnuM
{
    public enum EAlarmSystemManagerState
    {
        Default,
        Connected,
        Reconnected,
        Disconnected
    }
}
