/*
 * Sensor group kinds: kick, moving, movement, tilt and additional.
 */
namespace MagnuM
{
    public enum ESensorGroupType
    {
        Kick,
        Moving,
        Movement,
        Tilt,
        Additional
    }
}
