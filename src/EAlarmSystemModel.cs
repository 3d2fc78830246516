/*
 * Alarm system models, with Undefined as the zero default value.
 */
namespace MagnuM
{
    public enum EAlarmSystemModel
    {
        Undefined,
        MB250,
        MM350
    }
}
