/*
 * Supplies the alarm system model the app uses by default.
 */
namespace MagnuM
{
    public interface IAppConfig
    {
        EAlarmSystemModel DefaultSystemModel { get; }
    }
}
