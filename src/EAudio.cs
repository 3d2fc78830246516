/*
 * Sounds that IAudioService plays or stops, one member per sound.
 */
namespace MagnuM
{
    public enum EAudio
    {
        Alarm,
        StartEngine,
        StopEngine,
        ProtectionOn,
        ProtectionOff,
        OpenLock
    }
}
