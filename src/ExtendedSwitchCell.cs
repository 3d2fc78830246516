/*
 * A list cell that shows a label beside a switch, with a thin separator line below, styled by the
 * visual style service. The bindable Text and On properties push their values into the label and
 * switch through OnPropertyChanged. When the user flips the switch, its Toggled handler writes the
 * new state back to On while _cancelPropCh is set, so that value is not pushed back to the switch.
 * Tapping the cell flips On, which then moves the switch.
 */
using Xamarin.Forms;

namespace MagnuM
{
	public class ExtendedSwitchCell : ViewCell
	{
		private Label m_title;
		private Switch m_switch;

		public ExtendedSwitchCell ()
		{

			// An IVisualStyleService must be registered, or the font and color lookups below fail
			// on null.
			var visual_service = DependencyService.Get<IVisualStyleService>();

			m_title = new ExtendedLabel ()
			{
				FontFamily = visual_service.FontFamily,
				TextColor = visual_service.ListGroupHeaderTextColor,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
			};

			m_switch = new Switch {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.End
			};

			// The flag suppresses the copy back into the switch that setting On would otherwise
			// trigger.
			m_switch.Toggled += (sender, e) => {
				_cancelPropCh = true;
				On = ((Switch)sender).IsToggled;
				_cancelPropCh = false;
			};

			View = new StackLayout () {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = visual_service.MainBackgroundColor,
				Padding = new Thickness (25, Device.OnPlatform (3,0,0)),
				Spacing = 0,
				Children = {
					new StackLayout {
						Padding = new Thickness (0, 0, 0, 0),
						BackgroundColor = visual_service.MainBackgroundColor,
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						Children = {
							m_title,m_switch,
						}
					},


					new BoxView(){
						BackgroundColor = visual_service.ListSeparatorColor,
						HeightRequest = 0.5,
						MinimumHeightRequest = 0.5,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					}

				}
			};
		}

		public static readonly BindableProperty TextProperty = BindableProperty.Create<ExtendedSwitchCell,string>(p => p.Text, null);
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// True only while the Toggled handler writes On.
		/// </summary>
		bool _cancelPropCh = false;

		public static readonly BindableProperty OnProperty = BindableProperty.Create<ExtendedSwitchCell,bool>(p => p.On, false);
		public bool On
		{
			get { return (bool)GetValue(OnProperty); }
			set { SetValue(OnProperty, value); }
		}

		protected override void OnPropertyChanged (string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (_cancelPropCh)
			{
				return;
			}

			if (propertyName == TextProperty.PropertyName)
			{
				m_title.Text = this.Text;
			}
			else if (propertyName == OnProperty.PropertyName)
			{
				m_switch.IsToggled = this.On;	
			}
		}

		protected override void OnTapped()
		{
			base.OnTapped();
			// The new value reaches the switch through OnPropertyChanged, because the flag is
			// false here.
			On = !On;
		}

	}
}
