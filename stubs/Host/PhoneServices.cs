// Stand-ins for what the phone itself gives the app (toasts, permissions, dialogs, system
// resources): each shows itself on the text screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MagnuM.Host
{
    public class PhoneToasts : IToastNotificator
    {
        private readonly Screen m_screen;

        public PhoneToasts(Screen screen)
        {
            m_screen = screen;
        }

        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration)
        {
            m_screen.ShowEvent("TOAST " + type + ": " + title + ": " + description);
            return Task.FromResult(false);
        }
    }

    /// <summary>The phone's user has granted the app every permission it asks for.</summary>
    public class PhonePermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(PermissionStatus.Granted);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                result[permission] = PermissionStatus.Granted;
            return Task.FromResult(result);
        }
    }

    public class PhoneResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary, while the Android provider fills it with the Device.Styles
        /// text styles, so those style keys are not found here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Dialogs on the text screen: answered with yes / no.</summary>
    public class PhoneDialogs : IUserDialogs
    {
        private readonly Screen m_screen;

        public PhoneDialogs(Screen screen)
        {
            m_screen = screen;
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            var dialog = new ProgressDialog(m_screen, title, onCancel, cancelText);
            if (show)
                dialog.Show();
            return dialog;
        }

        /// <summary>
        /// Null okText and cancelText stay null here, while Acr.UserDialogs puts in its default OK
        /// and Cancel texts; Screen.Answer always answers a question with no accept text as false.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var question = new Question(title, message, okText, cancelText);
            m_screen.Ask(question);
            return question.Answer.Task;
        }

        public class ProgressDialog : IProgressDialog
        {
            private readonly Screen m_screen;

            public ProgressDialog(Screen screen, string title, Action onCancel, string cancelText)
            {
                m_screen = screen;
                Title = title;
                OnCancel = onCancel;
                CancelText = cancelText;
            }

            public string Title { get; }
            public Action OnCancel { get; }
            public string CancelText { get; }
            public bool IsShowing { get; private set; }

            public void Show()
            {
                IsShowing = true;
                m_screen.Loading = this;
            }

            public void Hide()
            {
                IsShowing = false;
                if (m_screen.Loading == this)
                    m_screen.Loading = null;
            }

            public void Cancel()
            {
                Hide();
                OnCancel?.Invoke();
            }

            public void Dispose() => Hide();
        }
    }

    /// <summary>A modal question: an alert or a confirm dialog.</summary>
    public class Question
    {
        public Question(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Answer { get; } = new TaskCompletionSource<bool>();
    }
}
