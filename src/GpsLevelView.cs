/*
 * Shows a "GPS" label beside four vertical bars whose background colors follow the GpsLevel
 * bindable property. Each bar is a BoxView bound to this view's GpsLevel through its own converter
 * instance, which holds a threshold. When GpsLevel changes, every binding reruns its converter,
 * and the converter picks the good or normal color from the visual style service. That service
 * must be registered with DependencyService before the view is constructed and before any
 * conversion runs.
 */
using System;
using Xamarin.Forms;

namespace MagnuM
{
    public class GpsLevelView : StackLayout
    {
        /// <summary>
        /// The default of 0 is below every threshold, so all four bars start in the normal color.
        /// </summary>
        public static readonly BindableProperty GpsLevelProperty = BindableProperty.Create<GpsLevelView, float>(p => p.GpsLevel, 0);

        public float GpsLevel
        {
            set { SetValue(GpsLevelProperty, value); }
            get { return (float)GetValue(GpsLevelProperty); }
        }


        private RelativeLayout m_layout;

        public GpsLevelView()
        {
            var visualStyleService = DependencyService.Get<IVisualStyleService>();
            var antenna = new Label { Text = "GPS", TextColor = visualStyleService.ToolbarTextColor, FontSize = 10, FontAttributes = FontAttributes.Bold};

            // Setting BindingContext to the view itself lets the property-name path resolve
            // against this instance's GpsLevel.
            var c1 = new BoxView { BindingContext = this };
            c1.SetBinding(VisualElement.BackgroundColorProperty, GpsLevelProperty.PropertyName, converter: new StepLevelColorConverter(3));
            var c2 = new BoxView { BindingContext = this };
            c2.SetBinding(VisualElement.BackgroundColorProperty, GpsLevelProperty.PropertyName, converter: new StepLevelColorConverter(5));
            var c3 = new BoxView { BindingContext = this };
            c3.SetBinding(VisualElement.BackgroundColorProperty, GpsLevelProperty.PropertyName, converter: new StepLevelColorConverter(8));
            var c4 = new BoxView { BindingContext = this };
            c4.SetBinding(VisualElement.BackgroundColorProperty, GpsLevelProperty.PropertyName, converter: new StepLevelColorConverter(12));
            
            m_layout = new RelativeLayout() { Padding = new Thickness(0, 0, 0, 5) };

            // The bars are 3 wide at x 0, 6, 12 and 18, with tops at 5, 1, -3 and -7 and heights
            // 6, 10, 14 and 18. Each bottom therefore sits at 11, so the bars rise like a
            // staircase from a common baseline.
            m_layout.Children.Add(c1, Constraint.Constant(0), Constraint.Constant(5), Constraint.Constant(3), Constraint.Constant(6));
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

                // The cast truncates toward zero: 7.9 becomes 7, so with thresholds 3, 5, 8 and 12
                // the first two bars turn good and the last two stay normal. The value must arrive
                // as a boxed float, or the unboxing cast throws.
                int level = (int) ((float) value);
                // A level below the threshold, or of 32 or more, gives the normal color, so a
                // level of 32 lights no bars at all.
                if (level >= m_changeLevel && level < 32)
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
            /// The bars only read the level, and no color is ever converted back into GpsLevel.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
