/*
 * Builds the main dashboard for a motorcycle alarm system as a RelativeLayout and keeps it bound
 * to whichever alarm system the manager reports as connected. The constructor makes the view the
 * binding context holder, builds a signal and last-update top bar, a row of state indicators, a
 * stacked picture of the bike with overlay images, a battery, voltage and balance bar and a button
 * block, and places them with width- and height-relative constraints. Child bindings name
 * properties such as "State" or "GsmLevel" and resolve against the inherited BindingContext, which
 * SetAlarmSystem replaces when the manager raises a ConnectedAlarmSystem change. Small converters
 * turn the bound state flags into indicator states and the update time into text.
 */
using System;
using MagnuM.Core;
using Xamarin.Forms;

namespace MagnuM
{
	public class MotoMainView : RelativeLayout
	{
		public static readonly BindableProperty LastUpdateProperty = BindableProperty.Create<BikeMainView, DateTime>(
			p => p.LastUpdate, default(DateTime), BindingMode.TwoWay);

		/// <summary>
		/// Sets the binding context before any child exists; children added afterwards inherit it,
		/// so every path-only binding below reads from the connected alarm system.
		/// </summary>
		public MotoMainView() : base()
		{
			m_manager = DependencyService.Get<IAlarmSystemsManager>();

			var visualStyle = DependencyService.Get<IVisualStyleService>();

			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.BackgroundColor = visualStyle.MainBackgroundColor;

			SetAlarmSystem(m_manager.ConnectedAlarmSystem);
			m_manager.PropertyChanged += OnManagerPropertyChanged;

			m_lastUpdate.HorizontalOptions = LayoutOptions.End;
			m_lastUpdate.VerticalOptions =  LayoutOptions.End;
			// The binding has no source, so "LastUpdate" is looked up on the inherited context,
			// the alarm system, rather than on this view's LastUpdate property.
			m_lastUpdate.SetBinding(Label.TextProperty, "LastUpdate", converter: new DateTimeConverter());
			m_lastUpdate.TextColor = visualStyle.ToolbarTextColor;
			m_lastUpdate.FontFamily = visualStyle.FontFamily;
			m_lastUpdate.FontSize = 12;
			m_lastUpdate.YAlign = TextAlignment.Center;

			// The chained assignment sets both the height request and the minimum height request
			// to 13.
			m_lastUpdate.MinimumHeightRequest = m_lastUpdate.HeightRequest = 13;

			m_lastUpdateTitle.XAlign = TextAlignment.Center;
			m_lastUpdateTitle.YAlign = TextAlignment.Start;
			m_lastUpdateTitle.HorizontalOptions = LayoutOptions.FillAndExpand;
			m_lastUpdateTitle.VerticalOptions = LayoutOptions.End;
			m_lastUpdateTitle.Text = AppResources.LastUpdateLbl;
			m_lastUpdateTitle.TextColor = visualStyle.ToolbarTextColor;
			m_lastUpdateTitle.FontFamily = visualStyle.FontFamily;
			m_lastUpdateTitle.FontSize = 7;
			m_lastUpdateTitle.MinimumHeightRequest = m_lastUpdateTitle.HeightRequest = 13;

			var manager = DependencyService.Get<IAlarmSystemsManager>();
			// A second PropertyChanged handler only reacts to "State": red text while the manager
			// is in any state other than Connected, toolbar color otherwise. Until the first
			// "State" notification the labels keep the toolbar color set above, whatever the
			// current state is.
			manager.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
				{
					if (e.PropertyName == "State")
					{
						if (manager.State == EAlarmSystemManagerState.Connected)
						{
							m_lastUpdate.TextColor = visualStyle.ToolbarTextColor;
							m_lastUpdateTitle.TextColor = visualStyle.ToolbarTextColor;
						}
						else
						{
							m_lastUpdate.TextColor = Color.Red;
							m_lastUpdateTitle.TextColor = Color.Red;
						}
					}
				};

			var gsmLevel = new GsmLevelView();
			gsmLevel.SetBinding(GsmLevelView.GsmLevelProperty, "GsmLevel");

			var gpsLevel = new GpsLevelView();
			gpsLevel.SetBinding(GpsLevelView.GpsLevelProperty, "GpsLevel");

			var topBar = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = visualStyle.MainBackgroundColor,
				Orientation = StackOrientation.Horizontal,

				Children =
					{
						gsmLevel, gpsLevel,

						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.EndAndExpand,
							Padding = new Thickness(0,10),
							Spacing = 10,
							Children  = { m_lastUpdateTitle, m_lastUpdate }
						}
					},

				Padding = new Thickness(15, 0)
			};
			
			// Indicators with a third image use Active_2 for a second active meaning; the
			// converters below choose it.
			m_engineState.DefaultSource = "engine_off";
			m_engineState.ActiveSource = "engine_on";
			m_engineState.Active_2_Source = "engine_lock";

			m_alarmState.DefaultSource = "alarm_off";
			m_alarmState.ActiveSource = "alarm_on";

			m_serviceModeState.DefaultSource = "serviceMode_off";
			m_serviceModeState.ActiveSource = "serviceMode_on";

			m_protectionState.DefaultSource = "protect_off";
			m_protectionState.ActiveSource = "protect_on";
			m_protectionState.Active_2_Source = "protect_autoback";

			m_addChan1State.DefaultSource = "addCh1_off";
			m_addChan1State.ActiveSource = "addCh1_on";

			m_addChan2State.DefaultSource = "addCh2_off";
			m_addChan2State.ActiveSource = "addCh2_on";

			m_ahjState.DefaultSource = "ahj_off";
			m_ahjState.ActiveSource = "ahj_on";

			// The three overlays have no default source, so their image is set only for the active
			// state.
			m_kofrState_1.DefaultSource = null;
			m_kofrState_1.ActiveSource = "saddle";

			m_kofrState_2.DefaultSource = null;
			m_kofrState_2.ActiveSource = "luggage_boot";

			m_supportState.DefaultSource = null;
			m_supportState.ActiveSource = "support";

			// Each converter maps the bound "State" flags to one indicator state; these five views
			// are the ones created with 0 in their field declarations.
			m_kofrState_1.SetBinding(AlarmStateIndicatorView.StateProperty, "State", converter:new AlarmStateConverter<AlarmStateIndicatorView.IndicatorState>(state =>
				{
					if (state.Is(EMotoState.Cofr_1))
						return AlarmStateIndicatorView.IndicatorState.Active;

					return AlarmStateIndicatorView.IndicatorState.Default;
				}));

			m_kofrState_2.SetBinding(AlarmStateIndicatorView.StateProperty, "State", converter: new AlarmStateConverter<AlarmStateIndicatorView.IndicatorState>(state =>
			{
				if (state.Is(EMotoState.Cofr_2))
					return AlarmStateIndicatorView.IndicatorState.Active;

				return AlarmStateIndicatorView.IndicatorState.Default;
			}));

			m_supportState.SetBinding(AlarmStateIndicatorView.StateProperty, "State", converter: new AlarmStateConverter<AlarmStateIndicatorView.IndicatorState>(state =>
			{
				if (state.Is(EMotoState.Step))
					return AlarmStateIndicatorView.IndicatorState.Active;

				return AlarmStateIndicatorView.IndicatorState.Default;
			}));

			// EngineBlocked is tested before EngineRunning, so a blocked engine shows the lock
			// image even if the running flag is also set.
			m_engineState.SetBinding(AlarmStateIndicatorView.StateProperty, "State", converter:new AlarmStateConverter<AlarmStateIndicatorView.IndicatorState>(state =>
				{
					if (state.Is(EMotoState.EngineBlocked))
						return AlarmStateIndicatorView.IndicatorState.Active_2;

					if (state.Is(EMotoState.EngineRunning))
						return AlarmStateIndicatorView.IndicatorState.Active;

					return AlarmStateIndicatorView.IndicatorState.Default;
				}));

			// AutoSetProtection wins over Protection in the same way, giving the auto-return image
			// when both flags are set.
			m_protectionState.SetBinding(AlarmStateIndicatorView.StateProperty, "State", converter: new AlarmStateConverter<AlarmStateIndicatorView.IndicatorState>(state =>
			{
				if (state.Is(EMotoState.AutoSetProtection))
					return AlarmStateIndicatorView.IndicatorState.Active_2;

				if (state.Is(EMotoState.Protection))
					return AlarmStateIndicatorView.IndicatorState.Active;

				return AlarmStateIndicatorView.IndicatorState.Default;
			}));

			var indicators = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = visualStyle.MainBackgroundColor,
				ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto } },
				RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
				Padding = new Thickness(5, 0),
				ColumnSpacing = 0,
			};

			// AddHorizontal puts each view in the next column of the single row, so this call
			// order is the left-to-right order on screen.
			indicators.Children.AddHorizontal(m_engineState);
			indicators.Children.AddHorizontal(m_alarmState);
			indicators.Children.AddHorizontal(m_serviceModeState);
			indicators.Children.AddHorizontal(m_protectionState);
			indicators.Children.AddHorizontal(m_addChan1State);
			indicators.Children.AddHorizontal(m_addChan2State);
			indicators.Children.AddHorizontal(m_ahjState);

			m_mainImage = new Image
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFit,
			};

			// The bike picture is added to the container first, so the saddle, luggage and support
			// overlays added after it are drawn on top of it at the same full size.
			m_mainImage.Source = "MainImg";
			AddImgToMainImg(m_mainImage);

			AddImgToMainImg(m_kofrState_1);
			AddImgToMainImg(m_kofrState_2);
			AddImgToMainImg(m_supportState);

			var bateryLevelView = new BateryLevelView();
			bateryLevelView.SetBinding(BateryLevelView.EnergyLevelProperty, "BatteryLevel");

			var balanceLevelView = new BalanceLevelView();
			balanceLevelView.SetBinding(BalanceLevelView.BalanceLevelProperty, "BalanceLevel");

			var voltageView = new VoltageLevelView();
			voltageView.SetBinding(VoltageLevelView.VoltageLevelProperty, "BatteryVoltage");


			var bottomBar = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Padding = new Thickness(0),
				Children =
				{
					bateryLevelView,
					new LineSeparatorView
					{
						SeparatorOrientation = LineSeparatorView.SeparatorOrientations.Vertical,
						SeparatorColor = visualStyle.ToolbarBackgroundColor,
						FixedSeparatorLenght = 1
					},
					voltageView,
					new LineSeparatorView
					{
						SeparatorOrientation = LineSeparatorView.SeparatorOrientations.Vertical,
						SeparatorColor = visualStyle.ToolbarBackgroundColor,
						FixedSeparatorLenght = 1
					},
					balanceLevelView,
				}
			};

			// With W as width and H as height: top bar at 0 with height W/8, indicators directly
			// below at W/8 with height W/12, image container at W/4.7 (just below W/8 + W/12) with
			// height 0.35H. For W=360, H=640 that gives 0–45, 45–75 and 76.6 with height 224.
			this.Children.Add(topBar,
				Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent(l => l.Width),
				Constraint.RelativeToParent(l => l.Width / 8)
				);

			this.Children.Add(indicators,
				Constraint.Constant(0), Constraint.RelativeToParent(l => l.Width / 8),
				Constraint.RelativeToParent(l => l.Width),
				Constraint.RelativeToParent(l => l.Width / 12));

			this.Children.Add(mainImageContainer,
				Constraint.Constant(0), Constraint.RelativeToParent(l => l.Width/4.7f),
				Constraint.RelativeToParent(l => l.Width),
				Constraint.RelativeToParent(l => l.Height * 0.35f)
				);

			// The bottom bar ends where the button block starts: buttons run from H - 0.69W to H,
			// and the bar sits W/10 above that. For W=360, H=640 the bar spans 355.6–391.6 and the
			// buttons 391.6–640.
			this.Children.Add(bottomBar,
				Constraint.Constant(0), Constraint.RelativeToParent(l => l.Height - l.Width * 0.69 - l.Width / 10),
				Constraint.RelativeToParent(l => l.Width),
				Constraint.RelativeToParent(l => l.Width / 10)
				);

			var buttons = new MainButtons();

			this.Children.Add(buttons,
				Constraint.Constant(0), Constraint.RelativeToParent(l => l.Height - l.Width * 0.69),
				Constraint.RelativeToParent(l => l.Width),
				Constraint.RelativeToParent(l => l.Width * 0.69)
				);
		}

		/// <summary>
		/// Stretches an image over the whole shared container with a transparent background so
		/// images added later overlay earlier ones without hiding them.
		/// </summary>
		void AddImgToMainImg(Image img)
		{
			img.Aspect = Aspect.AspectFit;
			img.BackgroundColor = Color.Transparent;
			mainImageContainer.Children.Add(img,
				Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent(l => l.Width), Constraint.RelativeToParent(l => l.Height));
		}

		/// <summary>
		/// CLR wrapper over LastUpdateProperty; the value lives in the bindable property store.
		/// </summary>
		public DateTime LastUpdate
		{
			get { return (DateTime)GetValue(LastUpdateProperty); }
			set { SetValue(LastUpdateProperty, value); }
		}

		/// <summary>
		/// One-way converter for the last-update label; formatting back to a DateTime is not
		/// supported.
		/// </summary>
		private class DateTimeConverter: IValueConverter
		{
			public DateTimeConverter()
			{
			}

			#region IValueConverter implementation

			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
			    // The cast assumes the bound value is a DateTime; any other type throws here. A UTC
			    // date, such as the tracking server's, is shown in local time.
			    var date = ((DateTime)value).ToLocalTime();
                // The pattern gives two-digit day, month and year separated by dots, three spaces,
                // then 24-hour hours and minutes.
                var str = date.ToString("dd.MM.yy   HH:mm");

				return str;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// Throws because the label binding is only ever read from the source.
				throw new NotImplementedException();
			}

			#endregion
			}

		/// <summary>
		/// Reacts only to "ConnectedAlarmSystem"; other manager changes are ignored here, and
		/// "State" is handled by the lambda in the constructor.
		/// </summary>
		void OnManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "ConnectedAlarmSystem")
			{
				SetAlarmSystem(m_manager.ConnectedAlarmSystem);
			}
		}

		/// <summary>
		/// Replacing BindingContext rebinds every child binding at once to the new system.
		/// </summary>
		void SetAlarmSystem(IAlarmSystem system)
		{ 
			BindingContext = system;
		}

		Image m_gsmLevel = new Image();
		Image m_gpsLevel = new Image();

		Label m_lastUpdateTitle = new Label();
		Label m_lastUpdate = new Label();

		/// <summary>
		/// The flag passed in is kept by the indicator; views given 0 have their state chosen by
		/// the converter bindings set in the constructor.
		/// </summary>
		AlarmStateIndicatorView m_engineState = new AlarmStateIndicatorView(0);
		AlarmStateIndicatorView m_alarmState = new AlarmStateIndicatorView((ulong)EMotoState.Alarm);
		AlarmStateIndicatorView m_serviceModeState = new AlarmStateIndicatorView((ulong)EMotoState.ServiceMode);
		AlarmStateIndicatorView m_protectionState = new AlarmStateIndicatorView(0);
		AlarmStateIndicatorView m_addChan1State = new AlarmStateIndicatorView((ulong)EMotoState.AdditionalChannel_1);
		AlarmStateIndicatorView m_addChan2State = new AlarmStateIndicatorView((ulong)EMotoState.AdditionalChannel_2);
		AlarmStateIndicatorView m_ahjState = new AlarmStateIndicatorView((ulong)EMotoState.Ahj);
		AlarmStateIndicatorView m_kofrState_1 = new AlarmStateIndicatorView(0);
		AlarmStateIndicatorView m_kofrState_2 = new AlarmStateIndicatorView(0);
		AlarmStateIndicatorView m_supportState = new AlarmStateIndicatorView(0);
		Image m_mainImage;

		/// <summary>
		/// Shared container for the bike picture and its overlays; AddImgToMainImg fills it with
		/// each added image.
		/// </summary>
		RelativeLayout mainImageContainer = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

		/// <summary>
		/// Kept for OnManagerPropertyChanged, which reads ConnectedAlarmSystem from it on each
		/// change.
		/// </summary>
		IAlarmSystemsManager m_manager;
	}
}
