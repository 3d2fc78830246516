/*
 * A ListView that fills its parent both ways and, while IsSelectable is false (the default),
 * clears each selection as soon as it is made, so taps never leave a row highlighted.
 */
using Xamarin.Forms;

namespace MagnuM
{
    public class ExtendedListView : ListView
    {
        public ExtendedListView()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            this.ItemSelected += (sender, e) =>
            {
                var view = sender as ExtendedListView;
                if (view != null)
                {
                    // The null check keeps the clearing from running again if the null assignment
                    // raises ItemSelected itself.
                    if (!view.IsSelectable && view.SelectedItem != null)
                    {
                        view.SelectedItem = null;
                    }
                }
            };
        }

        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }


        public static readonly BindableProperty IsSelectableProperty = BindableProperty.Create<ExtendedListView, bool>(p => p.IsSelectable, default(bool));
    }
}
