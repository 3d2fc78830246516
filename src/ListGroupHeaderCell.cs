/*
 * Renders a list group header as a themed band holding a left-aligned label and a right-aligned
 * image, set inside a white outer frame. Colors and font come from the registered
 * IVisualStyleService when each cell is built. The bindable Text and ImageSource properties are
 * copied into the label and image from OnPropertyChanged.
 */
using Xamarin.Forms;

namespace MagnuM
{
    public class ListGroupHeaderCell : ViewCell
    {
        #region Internal Definition

        /// <summary>
        /// Receives its text only through OnPropertyChanged, never by binding directly.
        /// </summary>
        readonly ExtendedLabel m_label;
        readonly Image m_image;

        #endregion

        #region Instance Initialization

        public ListGroupHeaderCell()
        {
            // Expects an IVisualStyleService implementation to be registered before the first cell
            // is created, because its members are read here.
            IVisualStyleService visuals = DependencyService.Get<IVisualStyleService>();

            m_label = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                TextColor = visuals.ListGroupHeaderTextColor,
                FontFamily = visuals.FontFamily,
                VerticalTextAlignment = TextAlignment.Center,

                FontSize = 10,
            };

            m_image = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            // The themed band is padded 15 on the left and right, which keeps the label and image
            // away from its edges.
            StackLayout l_header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = visuals.ListGroupHeaderBackgroundColor,
                Children = { m_label, m_image },
            };

            // The outer padding of 15, 5, 15, 0 insets the band so white shows above and at its
            // sides but not below it.
            StackLayout l_cell = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 5,15,0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { l_header },
            };

            View = l_cell;
        }

        #endregion

        #region Background / Configuration

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create<ListGroupHeaderCell, string>(p => p.Text, null);

        public ImageSource ImageSource
        {
            set { SetValue(ImageSourceProperty, value); }
            get { return (ImageSource)GetValue(ImageSourceProperty); }
        }

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create<ListGroupHeaderCell, ImageSource>(p => p.ImageSource, null);

        #endregion

        #region Events Handling

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Calls the base first so normal bindable change notification still happens before the
            // child views are updated.
            base.OnPropertyChanged(propertyName);
            
            // Other property names fall through without touching the child views.
            if (propertyName == TextProperty.PropertyName)
            {
                m_label.Text = Text;
            }
            else if (propertyName == ImageSourceProperty.PropertyName)
            {
                m_image.Source = this.ImageSource;
            }
        }

        #endregion
    }
}
