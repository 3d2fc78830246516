/*
 * Builds the list row for a sensor item and converts its zone into display text. The row shows
 * three things: the zone name, a switch bound to `IsEnabled`, and a level label coloured by the
 * enabled state. Tapping the row toggles `IsEnabled` when `CanChangeEnabledState` allows it.
 * Tapping the level label of an enabled item publishes a `StartEditSensorMessage` through
 * `MessagingCenter` so that a subscriber can open an editor for that item. The fonts and colours
 * come from the `IVisualStyleService` registered with `DependencyService`.
 */
using System;
using System.Globalization;
using MagnuM.Core;
using RestSharp.Extensions;
using Xamarin.Forms;

namespace MagnuM
{
    public class SensorsListViewCell : ViewCell
    {
        public SensorsListViewCell()
        {
            var visual = DependencyService.Get<IVisualStyleService>();

            var nameLabel = new Label()
            {
                FontFamily = visual.FontFamily,
                TextColor = visual.ListTextColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Binding to the path "." hands the whole bound item to the converter, so the text is
            // worked out from the item's `Zone` and not from a single property.
            nameLabel.SetBinding(Label.TextProperty, ".", converter: new SensorToTextConverter());

            var switchBox = new Switch()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            switchBox.SetBinding(Switch.IsToggledProperty, "IsEnabled");
            // The switch is hidden for items whose enabled state cannot change, which matches the
            // guard in `OnTapped`.
            switchBox.SetBinding(VisualElement.IsVisibleProperty, "CanChangeEnabledState");

            var levelLabel = new Label();
            levelLabel.HorizontalOptions = LayoutOptions.End;
            levelLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            levelLabel.VerticalTextAlignment = TextAlignment.Center;
            levelLabel.FontFamily = visual.FontFamily;
            levelLabel.InputTransparent = false;
            // A fixed width of 75 keeps the level column the same width in every row, whatever the
            // text length.
            levelLabel.WidthRequest = 75;
            levelLabel.MinimumWidthRequest = 75;

            var tapGesture = new TapGestureRecognizer();
        
            // Taps on a disabled item are ignored, so editing can only start from an enabled
            // sensor.
            tapGesture.Tapped += (sender, e) => { 
                if (BindingContext is BaseSensorItem && (BindingContext as BaseSensorItem).IsEnabled)
                {
                    MessagingCenter.Send<object, StartEditSensorMessage>(this, StartEditSensorMessage.Name, new StartEditSensorMessage(BindingContext as BaseSensorItem));
                }
            };
            levelLabel.GestureRecognizers.Add(tapGesture);

            levelLabel.SetBinding(Label.TextProperty, "LevelWithUnit", stringFormat: "{0}");

            // The text colour follows `IsEnabled`, using the enabled or disabled colour from the
            // visual style service.
            levelLabel.SetBinding(Label.TextColorProperty, "IsEnabled", converter: new BooleanToObjectConverter<Color>() { TrueObject = visual.EnabledTextColor, FalseObject = visual.DisabledTextColor });

            var sl = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = visual.MainBackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(30, 0, 0, 0)
            };

            sl.Children.Add(nameLabel);
            sl.Children.Add(switchBox);
            sl.Children.Add(levelLabel);

            View = sl;
        }

        /// <summary>
        /// Tapping anywhere on the row flips IsEnabled on the bound item, if its state can change.
        /// </summary>
        protected override void OnTapped()
        {
            base.OnTapped();

            var bindingContext = BindingContext as BaseSensorItem;

            // A null or non-sensor context, or an item that cannot change state, leaves the row
            // unchanged.
            if (bindingContext != null && bindingContext.CanChangeEnabledState)
            {
                bindingContext.IsEnabled = !bindingContext.IsEnabled;
            }
        }
    }

    public class SensorToTextConverter : IValueConverter
    {
        public SensorToTextConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This text is returned when the value is null or is not a `BaseSensorItem`.
            string result = "Undefined";

            var item = value as BaseSensorItem;

            if(item != null)
            {
                switch(item.Zone)
                {
                    case ESensorZone.Main:
                        result = AppResources.SensorZoneMain;
                        break;
                    case ESensorZone.MainWithEngineRunning:
                        result = AppResources.SensorZoneMainWithRunningEngine;
                        break;
                    case ESensorZone.Warning:
                        result = AppResources.SensorZoneWarning;
                        break;
                    default:
                        // Zones other than the three localized ones show their raw enum member
                        // name.
                        result = Enum.GetName(typeof(ESensorZone), item.Zone);
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works one way only, because the label never writes back to the item.
            throw new NotSupportedException();
        }
    }

    public class ExtendedCheckBox : BoxView
    {
        public ExtendedCheckBox()
        {

        }
    }

    /// <summary>
    /// Carries the tapped sensor item to subscribers registered under
    /// `StartEditSensorMessage.Name`.
    /// </summary>
    public class StartEditSensorMessage : BaseMessageT<BaseSensorItem>
    {
        public StartEditSensorMessage(BaseSensorItem param) : base(param)
        {
        }
    }
}
