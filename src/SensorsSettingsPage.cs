/*
 * Builds a page that lists the connected alarm system's sensors, grouped by sensor group type, and
 * lets the user adjust one sensor's level in an overlay. Each group header gets its text and image
 * name from the group key through two nested converters. A message subscribed in the constructor
 * opens the edit overlay for the sensor it carries, and the overlay's slider writes straight into
 * that sensor's Level. The toolbar's ready action pops the modal page, sends a save command, then
 * sends five level commands in a fixed order through the shared manager.
 */
namespace MagnuM
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Xamarin.Forms;
    using MagnuM.Core;
    using MagnuM.Droid;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;

    public class SensorsSettingsPage : ContentPage
    {
        /// <summary>
        /// Holds the main layout and is set as the page content; the edit overlay is shown on it
        /// and hidden from it, so both the constructor and StartEditSensorLevel need this same
        /// instance.
        /// </summary>
        readonly LayoutContainer m_layoutContainer;

        /// <summary>
        /// Maps a group key to localized header text; any value outside the five named cases falls
        /// back to the enum member name.
        /// </summary>
        class SensorGroupTypeToTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Unboxing cast, so the bound value must be an ESensorGroupType.
                ESensorGroupType sensorGroupType = (ESensorGroupType)value;
                string retValue = string.Empty;

                switch (sensorGroupType)
                {
                    case ESensorGroupType.Kick:
                        retValue = AppResources.KickSensor;
                        break;
                    case ESensorGroupType.Movement:
                        retValue = AppResources.MovementSensor;
                        break;
                    case ESensorGroupType.Moving:
                        retValue = AppResources.MovingSensor;
                        break;
                    case ESensorGroupType.Tilt:
                        retValue = AppResources.TiltSensor;
                        break;
                    case ESensorGroupType.Additional:
                        retValue = AppResources.AdditionalSensor;
                        break;
                    default:
                        // Enum.GetName returns null for a value that has no named member, so such
                        // a header would get null text.
                        retValue = Enum.GetName(typeof( ESensorGroupType ), value);
                        break;
                }

                return retValue;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds an image resource name from the enum member name, e.g. Tilt gives "sensor_Tilt";
        /// it is used for list headers and for the overlay icon.
        /// </summary>
        class SensorGroupTypeToImgConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "sensor_" + Enum.GetName(typeof( ESensorGroupType ), value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Resolved once in the constructor and shared by the ready action and ExecuteSensorsLevel.
        /// </summary>
        IAlarmSystemsManager manager;

        public SensorsSettingsPage()
        {
            IVisualStyleService visualStyleService = DependencyService.Get<IVisualStyleService>();
            BackgroundColor = visualStyleService.MainBackgroundColor;

            // Local captured by readyAction; it makes the ready sequence run at most once for this
            // page.
            bool canceled;
            manager = DependencyService.Get<IAlarmSystemsManager>();

            #region initializing

            canceled = false;

            Action readyAction = async () =>
            {
                if (canceled)
                {
                    return;
                }
                // Set before the first await, so a second tap while the pop is in progress returns
                // at the check above.
                canceled = true;
                // The page is popped first, then the save command is awaited, and only then are
                // the level commands started; ExecuteSensorsLevel is not awaited, so the action
                // ends before those commands finish.
                await Navigation.PopModalAsync();

                await manager.ExecuteCommandAsync(EMotoCommands.SaveSensors);

                ExecuteSensorsLevel();
            };

            var topBar = new ToolbarView
            {
                ButtonText = AppResources.ReadyBtn,
                ButtonAction = readyAction
            };

            var listView = new ExtendedListView
            {
                IsSelectable = false,
                SeparatorVisibility = SeparatorVisibility.None
            };

            var groupHeaderTemplate = new DataTemplate(typeof(ListGroupHeaderCell));
            // Both header bindings read the group's Key, which is the ESensorGroupType chosen by
            // the query below.
            groupHeaderTemplate.SetBinding(ListGroupHeaderCell.TextProperty, new Binding("Key", BindingMode.Default, new SensorGroupTypeToTextConverter()));
            groupHeaderTemplate.SetBinding(ListGroupHeaderCell.ImageSourceProperty, new Binding("Key", BindingMode.Default, new SensorGroupTypeToImgConverter()));
            listView.GroupHeaderTemplate = groupHeaderTemplate;
            listView.IsGroupingEnabled = true;
            DataTemplate cellTemplate = new DataTemplate(typeof(SensorsListViewCell));
            listView.ItemTemplate = cellTemplate;

            // GroupBy keeps groups in order of each type's first appearance, e.g. sensors Tilt,
            // Kick, Tilt give a Tilt group of two and then a Kick group of one.
            var groupedItems = from item in manager.ConnectedAlarmSystem.Sensors
                               group item by item.GroupType into grouped
                               select new ListViewGroup<ESensorGroupType, BaseSensorItem>(grouped.Key, grouped);

            // ToList runs the query once at construction; the collection is built from this list,
            // so sensors added to the system later do not appear.
            var groups = groupedItems.ToList();
            listView.ItemsSource = new ObservableCollection<ListViewGroup<ESensorGroupType, BaseSensorItem>>(groups);

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Children = {
                    topBar,
                    listView
                }
            };

            m_layoutContainer = new LayoutContainer(mainLayout);

            // Any sender publishing this message name opens the edit overlay for the sensor in
            // message.Parameter.
            MessagingCenter.Subscribe<object, StartEditSensorMessage>(this, StartEditSensorMessage.Name, (sender, message) =>
            {
                StartEditSensorLevel(message.Parameter);
            });

            // Device.OnPlatform takes iOS, Android and Windows Phone values, so only iOS gets a
            // 20-unit top padding.
            Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);

            #endregion initializing

            Content = m_layoutContainer;
        }

        /// <summary>
        /// The overlay's BindingContext is this sensor, so every path binding below resolves
        /// against it: "." passes the whole sensor, "GroupType" picks the icon and "Level" drives
        /// the slider and the level label.
        /// </summary>
        private void StartEditSensorLevel(BaseSensorItem sensor)
        {
            IVisualStyleService visualStyleService = DependencyService.Get<IVisualStyleService>();

            var valueLabel = new ExtendedLabel()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = visualStyleService.FontFamily,
                TextColor = visualStyleService.ToolbarTextColor,
                BackgroundColor = visualStyleService.ToolbarBackgroundColor,
                MinimumHeightRequest = 40,
                HeightRequest = 40,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Center
            };
            // Path "." hands the sensor object itself to SensorToTextConverter rather than one of
            // its properties.
            valueLabel.SetBinding( Label.TextProperty, ".", BindingMode.OneWay, new SensorToTextConverter() );

            var sensorImg = new Image
            {
                BackgroundColor = visualStyleService.ToolbarImgBackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 40,
                HeightRequest = 40,
                MinimumWidthRequest = 40,
                WidthRequest = 40
            };
            sensorImg.SetBinding(Image.SourceProperty, new Binding("GroupType", BindingMode.Default, new SensorGroupTypeToImgConverter()));

            var labelsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                    sensorImg,
                    valueLabel
                }
            };

            // The range is copied from the sensor once and is not bound; the object initializer
            // assigns Maximum before Minimum, so the upper bound moves first.
            var sensorSlider = new Slider
            {
                Maximum = sensor.Maximum,
                Minimum = sensor.Minimum,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Two-way binding writes each slider move into sensor.Level at once; the values reach
            // the device only through the commands sent after the page's ready action.
            sensorSlider.SetBinding( Slider.ValueProperty, "Level", BindingMode.TwoWay );

            // Starting from string.Empty forces string concatenation, e.g. Maximum 10 and Unit "g"
            // give "10g"; numbers format with the current culture.
            var maxData = string.Empty + sensor.Maximum + sensor.Unit;
            var minData = string.Empty + sensor.Minimum + sensor.Unit;

            // For the Moving group the minimum label shows the value times 1000 with an "m"
            // suffix, e.g. Minimum 0.5 gives "500m", while the maximum keeps the sensor's unit.
            if (sensor.GroupType == ESensorGroupType.Moving)
            {
                maxData = string.Empty + sensor.Maximum + sensor.Unit;
                minData = string.Empty + sensor.Minimum * 1000 + "m";
            }

            var levelLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Shows the raw Level value as text and updates as the slider moves.
            levelLabel.SetBinding( Label.TextProperty, "Level", BindingMode.TwoWay );

            var sensorRangeLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0),
                Children =
                {
                    new Label
                    {
                        BackgroundColor = Color.Transparent,
                        FontFamily = visualStyleService.FontFamily,
                        TextColor = visualStyleService.ToolbarTextColor,
                        Text = minData,
                    },
                    new BoxView
                    {
                           BackgroundColor = Color.Transparent,
                           HorizontalOptions = LayoutOptions.FillAndExpand
                    },
                    levelLabel,
                    new BoxView
                    {
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    },
                    new Label
                    {
                        BackgroundColor = Color.Transparent,
                        FontFamily = visualStyleService.FontFamily,
                        TextColor = visualStyleService.ToolbarTextColor,
                        Text = maxData,
                    },
                }
            };

            var readyButton = new ExtendedButton
            {
                Text = AppResources.ReadyBtn,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = visualStyleService.ButtonsBackgroundColor,
                BackgroundColor = Color.Transparent,
                BorderColor = visualStyleService.ButtonsBackgroundColor,
                BorderRadius = 1,
                BorderWidth = 2,
                WidthRequest = 150.0,
                MinimumWidthRequest = 150.0
            };
            // Only hides the overlay; the edited Level already sits on the sensor through the
            // slider binding.
            readyButton.Clicked += (_sender, _e) => 
            {
                m_layoutContainer.HideAll();
            };

            var modalView = new StackLayout
            {
                BindingContext = sensor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = visualStyleService.MainBackgroundColor,
                Padding = new Thickness(0),
                Spacing = 0,
                Children =
                {
                    labelsLayout,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10, 5, 10, 10),
                        Spacing = 0,
                        Children =
                        {
                            sensorSlider,
                            sensorRangeLayout,
                            readyButton
                        }
                    }
                }
            };

            // Constraints give a 15-unit margin on each side (x 15, width parent minus 30) and a
            // fixed height of 130 centred vertically, e.g. parent height 730 gives y = (730 - 130)
            // / 2 = 300.
            m_layoutContainer.ShowModalView(modalView,
                Constraint.RelativeToParent((RelativeLayout p) =>
                {
                    return 15;
                }),
                Constraint.RelativeToParent((RelativeLayout p) =>
                {
                    return (p.Height - 130) / 2;
                }),
                Constraint.RelativeToParent((RelativeLayout p) =>
                {
                    return p.Width - 30;
                }),
                Constraint.RelativeToParent((RelativeLayout p) =>
                {
                    return 130;
                }));
        }

        /// <summary>
        /// Sends the five level commands one at a time, each awaited before the next starts; being
        /// async void, its caller cannot await it.
        /// </summary>
        private async void ExecuteSensorsLevel()
        {
            await manager.ExecuteCommandAsync(EMotoCommands.SENS_SHOCK_M);
            await manager.ExecuteCommandAsync(EMotoCommands.SENS_SHOCK_W);
            await manager.ExecuteCommandAsync(EMotoCommands.SENS_TILT_M);
            await manager.ExecuteCommandAsync(EMotoCommands.SENS_TILT_W);
            await manager.ExecuteCommandAsync(EMotoCommands.DISTANCE);
        }
    }
}
