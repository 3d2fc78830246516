// Stand-in for Acr.UserDialogs (not served by any registry here). The phone that runs the app
// sets UserDialogs.Instance to its own dialogs; called members only.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
    }

    public static class UserDialogs
    {
        /// <summary>Set by the platform before the app starts.</summary>
        public static IUserDialogs Instance { get; set; }
    }
}
