/*
 * Shows a "GSM" label beside four vertical bars whose background colors track the GsmLevel
 * bindable property. Each bar is a BoxView bound to this view's GsmLevel through its own
 * converter, with thresholds 1, 4, 7 and 9. When GsmLevel changes, each converter truncates the
 * new level and compares it with its threshold to choose the good or normal color from the visual
 * style service. That service must be registered with DependencyService before the view is built
 * and while conversions run.
 */
using System;
using Xamarin.Forms;

namespace MagnuM
{
    public class GsmLevelView : StackLayout
    {
        /// <summary>
        /// The default of 0 is below the lowest threshold of 1, so every bar starts in the normal
        /// color.
        /// </summary>
        public static readonly BindableProperty GsmLevelProperty = BindableProperty.Create<GsmLevelView, float>(p => p.GsmLevel, 0);

        public float GsmLevel
        {
            set { SetValue(GsmLevelProperty, value); }
            get { return (float) GetValue(GsmLevelProperty); }
        }

        private RelativeLayout m_layout;

        public GsmLevelView()
        {
            var visualStyleService = DependencyService.Get<IVisualStyleService>();
            var antenna = new Label { Text = "GSM", TextColor = visualStyleService.ToolbarTextColor, FontSize = 10, FontAttributes = FontAttributes.Bold};

            // Binding against the view itself makes the GsmLevel property path resolve on this
            // instance.
            var c1 = new BoxView {BindingContext = this};
            c1.SetBinding(VisualElement.BackgroundColorProperty, GsmLevelProperty.PropertyName, converter: new StepLevelColorConverter(1));
            var c2 = new BoxView { BindingContext = this };
            c2.SetBinding(VisualElement.BackgroundColorProperty, GsmLevelProperty.PropertyName, converter: new StepLevelColorConverter(4));
            var c3 = new BoxView { BindingContext = this };
            c3.SetBinding(VisualElement.BackgroundColorProperty, GsmLevelProperty.PropertyName, converter: new StepLevelColorConverter(7));
            var c4 = new BoxView { BindingContext = this };
            c4.SetBinding(VisualElement.BackgroundColorProperty, GsmLevelProperty.PropertyName, converter: new StepLevelColorConverter(9));

            m_layout = new RelativeLayout() {Padding = new Thickness(0,0,0,5)};
            
            // The bars are 3 wide at x 0, 6, 12 and 18, with tops 5, 1, -3 and -7 and heights 6,
            // 10, 14 and 18. Every bottom lands at 11, which gives a rising staircase.
            m_layout.Children.Add(c1,Constraint.Constant(0),Constraint.Constant(5), Constraint.Constant(3), Constraint.Constant(6));
            m_layout.Children.Add(c2, Constraint.Constant(6), Constraint.Constant(1), Constraint.Constant(3), Constraint.Constant(10));
            m_layout.Children.Add(c3, Constraint.Constant(12), Constraint.Constant(-3), Constraint.Constant(3), Constraint.Constant(14));
            m_layout.Children.Add(c4, Constraint.Constant(18), Constraint.Constant(-7), Constraint.Constant(3), Constraint.Constant(18));

            Padding = new Thickness(0,10,0,10);
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.End;
            Orientation = StackOrientation.Horizontal;
            Children.Add(antenna);
            Children.Add(m_layout);
        }

        private class StepLevelColorConverter : IValueConverter
        {
            private readonly int m_changeLevel;

            public StepLevelColorConverter(int changeLevel)
            {
                m_changeLevel = changeLevel;
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var visualStyleService = DependencyService.Get<IVisualStyleService>();

                Color color = Color.Transparent;
                // The cast truncates toward zero: 8.5 becomes 8, so the bars with thresholds 1, 4
                // and 7 turn good while the one at 9 stays normal. The value must be a boxed
                // float, or the cast throws.
                int level = (int) ((float) value);
                // There is no upper cap here, so any level of 9 or more lights all four bars.
                if (level >= m_changeLevel)
                {
                    color = visualStyleService.GoodLevelColor;
                }
                else
                {
                    color = visualStyleService.NormalLevelColor;
                }
                return color;
            }

            /// <summary>
            /// The bars only display the level, and a color is never turned back into GsmLevel.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
