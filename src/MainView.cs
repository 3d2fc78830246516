using Xamarin.Forms;

namespace MagnuM
{
    /// <summary>
    /// Picks the control screen of a model.
    /// </summary>
    public static class MainView
    {
        public static View GetMainView(EAlarmSystemModel model)
        {
            if (model == EAlarmSystemModel.MB250)
                return new BikeMainView();

            return new MotoMainView();
        }
    }
}
