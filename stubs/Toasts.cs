// Stand-in for Plugin.Toasts (not served by any registry here); the platform registers the
// implementation. Called members only.
using System;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    public interface IToastNotificator
    {
        /// <summary>Shows a toast; the result tells whether the user tapped it.</summary>
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration);
    }
}
