/*
 * Sensor zones: main, main while the engine runs, and warning.
 */
namespace MagnuM
{
    public enum ESensorZone
    {
        Main,
        MainWithEngineRunning,
        Warning
    }
}
