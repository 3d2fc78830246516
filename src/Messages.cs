using Xamarin.Forms;

namespace MagnuM.Core
{
    /// <summary>
    /// A MessagingCenter message that carries one value. MessagingCenter tells messages apart by
    /// their type, so they share one name.
    /// </summary>
    public class BaseMessageT<T>
    {
        public const string Name = "MagnuM.Message";

        public BaseMessageT(T parameter)
        {
            Parameter = parameter;
        }

        public T Parameter { get; private set; }
    }

    /// <summary>
    /// Replaces the application's main page.
    /// </summary>
    public class ChangeMainPageMessage : BaseMessageT<Page>
    {
        public ChangeMainPageMessage(Page page) : base(page) { }
    }

    /// <summary>
    /// Shows (true) or hides (false) the loading dialog.
    /// </summary>
    public class ChangeWaitingAnimationMessage : BaseMessageT<bool>
    {
        public ChangeWaitingAnimationMessage(bool show) : base(show) { }
    }

    /// <summary>
    /// An alert on the main page.
    /// </summary>
    public class AlertPageMessage
    {
        public const string Name = "MagnuM.AlertPage";

        public AlertPageMessage(string title, string bodyMessage, string cancelBtn)
        {
            Title = title;
            BodyMessage = bodyMessage;
            CancelBtn = cancelBtn;
        }

        public string Title { get; private set; }
        public string BodyMessage { get; private set; }
        public string CancelBtn { get; private set; }
    }

    /// <summary>
    /// A warning shown as a toast.
    /// </summary>
    public class ShowWarningInfoMessage
    {
        public const string Name = "MagnuM.ShowWarningInfo";

        public ShowWarningInfoMessage(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; private set; }
        public string Description { get; private set; }
    }
}
