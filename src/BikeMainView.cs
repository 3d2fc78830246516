/*
 * Builds a bike dashboard screen whose widgets all bind to whichever alarm system the manager
 * reports as connected. The constructor sets that system as the BindingContext and resets it
 * whenever the manager signals a ConnectedAlarmSystem change. Because of this, binding paths such
 * as "GsmLevel", "State" and "BatteryLevel" always resolve against the current system. A second
 * handler turns the last-update labels red while the manager's state is anything but Connected.
 * Children are placed with RelativeLayout constraints computed from the view's width and height.
 * Two nested converters turn the update time and the state value into display text and an image
 * name.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using Xamarin.Forms;

using MagnuM.Core;

using Object = System.Object;

namespace MagnuM
{
	public class BikeMainView : RelativeLayout
	{
		readonly Image m_gsmLevel = new Image();
		readonly Image m_gpsLevel = new Image();
		readonly Label m_lastUpdateTitle = new Label();
		readonly Label m_lastUpdate = new Label();

		Image m_mainImage;

		/// <summary>
		/// Holds the main picture; it sits inside its own RelativeLayout so the picture can be
		/// stretched to the container's full size.
		/// </summary>
		readonly RelativeLayout mainImageContainer = new RelativeLayout {
			HorizontalOptions = LayoutOptions.FillAndExpand
		};

		IAlarmSystemsManager m_manager;

		/// <summary>
		/// The last-update label binds "LastUpdate" against the inherited BindingContext, which is
		/// the alarm system, not against this property.
		/// </summary>
		public static readonly BindableProperty LastUpdateProperty = 
			BindableProperty.Create<BikeMainView, DateTime>(p => p.LastUpdate, default(DateTime), BindingMode.OneWay);

		public BikeMainView()
		{
			m_manager = DependencyService.Get<IAlarmSystemsManager>();
			var visualStyle = DependencyService.Get<IVisualStyleService>();

			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			BackgroundColor = visualStyle.MainBackgroundColor;

			// Sets the context before subscribing, so the bindings created below already have a
			// source on first layout.
			SetAlarmSystem(m_manager.ConnectedAlarmSystem);

			m_manager.PropertyChanged += OnManagerPropertyChanged;

			m_lastUpdate.HorizontalOptions = LayoutOptions.End;
			m_lastUpdate.VerticalOptions = LayoutOptions.End;
			// The path is resolved on the alarm system through the inherited context, and the
			// converter formats the DateTime it returns.
			m_lastUpdate.SetBinding(
				Label.TextProperty, 
				"LastUpdate", 
				BindingMode.Default, 
				new DateTimeConverter());
			m_lastUpdate.TextColor = visualStyle.ToolbarTextColor;
			m_lastUpdate.FontFamily = visualStyle.FontFamily;
			m_lastUpdate.FontSize = 12;
			m_lastUpdate.YAlign = TextAlignment.End;
			m_lastUpdate.MinimumHeightRequest = 13;
			m_lastUpdate.HeightRequest = 13;

			m_lastUpdateTitle.XAlign = TextAlignment.End;
			m_lastUpdateTitle.YAlign = TextAlignment.Center;
			m_lastUpdateTitle.HorizontalOptions = LayoutOptions.FillAndExpand;
			m_lastUpdateTitle.VerticalOptions = LayoutOptions.End;
			m_lastUpdateTitle.Text = AppResources.LastUpdateLbl;

			m_lastUpdateTitle.TextColor = visualStyle.ToolbarTextColor;
			m_lastUpdateTitle.FontFamily = visualStyle.FontFamily;
			m_lastUpdateTitle.FontSize = 7;
			m_lastUpdateTitle.MinimumHeightRequest = 13;
			m_lastUpdateTitle.HeightRequest = 13;

			var manager = DependencyService.Get<IAlarmSystemsManager>();
			// Colours change only when a "State" notification arrives, so until the first one the
			// labels keep the toolbar colour set above.
			manager.PropertyChanged += (sender, e) => {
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

			StackLayout mainTop = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = visualStyle.MainBackgroundColor,
				Orientation = StackOrientation.Horizontal,
				Children = {
					gsmLevel, 
					gpsLevel,
					new StackLayout {
						Orientation = StackOrientation.Horizontal, 
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.EndAndExpand,
						Padding = new Thickness(0, 10),
						Spacing = 10,
						Children = {
							m_lastUpdateTitle,
							m_lastUpdate
						}
					}
				},
				Padding = new Thickness(15, 0)
			};

			var modeImage = new Image {
				HorizontalOptions = LayoutOptions.CenterAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			modeImage.SetBinding(Image.SourceProperty, "State", BindingMode.OneWay, new SystemStateToModeImgSourceConverter());

			var stateLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,

				Children = {
					modeImage
				}
			};

			var mainMagnuMIcon = new Image {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			mainMagnuMIcon.Aspect = Aspect.AspectFill;


			// The picture is assigned to m_mainImage before being added, so the field refers to
			// the instance inside mainImageContainer.
			m_mainImage = mainMagnuMIcon;
			m_mainImage.Source = "MainImg";

			AddImgToMainImg (m_mainImage);


			var energyLevel = new BateryLevelView {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Padding = new Thickness(0, 0, 25, 0)
			};
			energyLevel.SetBinding (BateryLevelView.EnergyLevelProperty, "BatteryLevel");

			var balanceLevel = new BalanceLevelView {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Padding = new Thickness(25, 0, 0, 0)
			};
			balanceLevel.SetBinding (BalanceLevelView.BalanceLevelProperty, "BalanceLevel");

			StackLayout secondLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Padding = new Thickness(0),
				Children = {
					energyLevel,

					new LineSeparatorView {
						SeparatorOrientation = LineSeparatorView.SeparatorOrientations.Vertical,
						SeparatorColor = visualStyle.ToolbarBackgroundColor,
						FixedSeparatorLenght = 1

					},

					balanceLevel
				}
			};

			var buttons = new MainButtons();

			// For a 400 by 800 view: mainTop spans y 0–50, stateLayout y 50–90, and
			// mainImageContainer starts at y≈85.1 with height 280. secondLayout sits at
			// y=800−276−40=484 with height 40, and buttons at y=524 with height 276. The bottom
			// two rows are anchored to the bottom edge, not to the rows above them.
			Children.Add(mainTop, 
				Constraint.Constant(0), Constraint.Constant(0), 
				Constraint.RelativeToParent(l => l.Width), Constraint.RelativeToParent(l => l.Width / 8));

			Children.Add(stateLayout, 
				Constraint.Constant(0), Constraint.RelativeToParent(l => l.Width / 8), 
				Constraint.RelativeToParent(l => l.Width), Constraint.RelativeToParent(l => l.Width / 10));

			Children.Add(mainImageContainer, 
				Constraint.Constant(0), Constraint.RelativeToParent(l => l.Width / 4.7),
				Constraint.RelativeToParent(l => l.Width), Constraint.RelativeToParent(l => l.Height * 0.35));

			Children.Add(secondLayout, 
				Constraint.Constant(0), Constraint.RelativeToParent(l => l.Height - l.Width * 0.69 - l.Width / 10),
				Constraint.RelativeToParent(l => l.Width), Constraint.RelativeToParent(l => l.Width / 10));

			Children.Add(buttons, 
				Constraint.Constant(0), Constraint.RelativeToParent(l => l.Height - l.Width * 0.69),
				Constraint.RelativeToParent(l => l.Width), Constraint.RelativeToParent(l => l.Width * 0.69));
		}


		/// <summary>
		/// Forces AspectFill and a transparent background, then pins the image to the container's
		/// full width and height at its origin.
		/// </summary>
		private void AddImgToMainImg(Image img)
		{
			
			img.Aspect = Aspect.AspectFill;
			img.BackgroundColor = Color.Transparent;
			mainImageContainer.Children.Add(
				img,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent(l => l.Width),
				Constraint.RelativeToParent(l => l.Height));
		}


		/// <summary>Last update date.</summary>
		public DateTime LastUpdate
		{
			get { return (DateTime)GetValue(LastUpdateProperty); }
			set { SetValue (LastUpdateProperty, value); }
		}

		void OnManagerPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			// Other property notifications are ignored here; the name must match exactly, since it
			// is compared as a plain string.
			if (e.PropertyName == "ConnectedAlarmSystem")
			{
				SetAlarmSystem(m_manager.ConnectedAlarmSystem);
			}
		}

		void SetAlarmSystem(IAlarmSystem system)
		{
			// Replacing BindingContext makes every child binding re-read its path from the new
			// system.
			BindingContext = system;
		}

		class DateTimeConverter : IValueConverter
		{
			public DateTimeConverter()
			{
			}

			public Object Convert(
				Object value, Type targetType, Object parameter, CultureInfo culture)
			{
				// The unboxing cast expects a DateTime value; it produces
				// day.month.two-digit-year, three spaces, then 24-hour hours:minutes.
				DateTime date = (DateTime)value;
				String ret = date.ToString("dd.MM.yy   HH:mm");

				return ret;
			}

			public Object ConvertBack(
				Object value, Type targetType, Object parameter, CultureInfo culture)
			{
				// Only a binding that writes back from the label would reach this method.
				throw new NotImplementedException();
			}
		}

		class SystemStateToModeImgSourceConverter : IValueConverter
		{
			public SystemStateToModeImgSourceConverter()
			{
			}

			public Object Convert(
				Object value, Type targetType, Object parameter, CultureInfo culture)
			{
				// The unboxing cast succeeds only when "State" yields a boxed UInt64, not another
				// integer type.
				UInt64 state = (UInt64)value;

				String path = String.Empty;
				// The tests run in a fixed order, so the first matching Is check decides. A state
				// matching both PowerOff and ModeTracker shows "mode_off", and a state matching
				// none of the three falls through to "mode_beacon".
				if (state.Is(EBikeState.PowerOff))
				{
					path = "mode_off";
				}
				else
				if (state.Is(EBikeState.ModeTracker))
				{
					path = "mode_tracker";
				}
				else
				if (state.Is(EBikeState.ModeProtection))
				{
					path = "mode_protection";
				}
				else
				{
					path = "mode_beacon";
				}

				// The returned string becomes the Image source and is resolved as a resource name
				// by Xamarin.Forms.
				return path;
			}

			public Object ConvertBack(
				Object value, Type targetType, Object parameter, CultureInfo culture)
			{
				throw new NotImplementedException();
			}
		}



	}
}
