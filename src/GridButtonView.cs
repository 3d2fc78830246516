/*
 * Builds a tile-style button from layers. A full-size ExtendedButton sits underneath, and an
 * image, a caption and a hidden add image are stacked on top as input-transparent children so
 * touches reach the button. The tile re-raises the button's Clicked and LongPress events with
 * itself as sender. UpdateInfo sets the image and caption and enables the button only when there
 * is something to show. IsImageOnly swaps the image and caption for the add image.
 */
using System;
using Xamarin.Forms;
using System.ComponentModel;

namespace MagnuM
{
	public class GridButtonView : AbsoluteLayout
	{
		protected ExtendedButton m_btn;
		protected Image m_img;
		protected Label m_label;
		protected Image m_addImg;

		public GridButtonView(double imgScale = 0.5)
		{
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.HorizontalOptions = LayoutOptions.FillAndExpand;

			IVisualStyleService styleService = DependencyService.Get<IVisualStyleService>();
			m_btn = new ExtendedButton()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = styleService.MainBackgroundColor,
				NormalBackgroundColor = styleService.MainBackgroundColor,
				SelectedBackgroundColor = styleService.MainButtonsSelectedColor,
				BorderRadius = 0,
				IsEnabled = false
			};
			m_btn.Clicked += delegate(object sender, EventArgs e) {
				if(this.Clicked != null)
					this.Clicked.Invoke(this, e);
			};
			m_btn.LongPress += delegate(object sender, EventArgs e)
			{
				// When LongPress has no subscriber, the incoming args are marked as not handled.
				var handledEvent = e as HandledEventArgs;
				if(this.LongPress != null)
					this.LongPress.Invoke(this, e);
				else
					handledEvent.Handled = false;
			};
			
			AbsoluteLayout.SetLayoutFlags(m_btn, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(m_btn, new Rectangle(0, 0, 1, 1));
			
			Children.Add(m_btn);

			m_img = new Image
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Center,
				InputTransparent = true
			};
			m_label = new Label()
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalTextAlignment = TextAlignment.Center,
				BackgroundColor = Color.Transparent,
				TextColor = styleService.MenuButtonsTextColor,
				FontFamily = styleService.FontFamily,
				FontSize = Device.OnPlatform(16, 18, 16),
				InputTransparent = true
			};
			var contentLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				InputTransparent = true,
				Children =
				{
					m_img
				}
			};

			AbsoluteLayout.SetLayoutFlags(contentLayout, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutFlags(m_label, AbsoluteLayoutFlags.All);
			
			// With the default imgScale of 0.5, the image box is centred horizontally at
			// proportional y (0.5/2)+0.1 = 0.35, and its width and height are each 0.25 of the
			// tile.
			AbsoluteLayout.SetLayoutBounds(contentLayout, new Rectangle(0.5, (1 - imgScale) / 2 + 0.1, imgScale / 2, imgScale / 2));
			// The caption spans the full width. For imgScale 0.5 its y is 1-0.25+0.1 = 0.85, and
			// its height is 0.5/2 = 0.25 on Android or 0.5/1.4 ≈ 0.36 on iOS.
			AbsoluteLayout.SetLayoutBounds(m_label, new Rectangle(0.0, 1 - (1 - imgScale) / 2 + 0.1, 1, (1 - imgScale) / Device.OnPlatform(1.4, 2, 2)));

			Children.Add(contentLayout);
			Children.Add(m_label);

			m_addImg = new Image()
			{
				Source = "AddAlarm",
				IsVisible = false,
				InputTransparent = true
			};

			AbsoluteLayout.SetLayoutFlags(m_addImg, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(m_addImg, new Rectangle(0.5, 0.5, 0.25, 0.25));
			
			Children.Add(m_addImg);
		}

		public event EventHandler Clicked;
		public event EventHandler LongPress;

		bool _IsImageOnly;

		public bool IsImageOnly
		{
			get{ return _IsImageOnly; }
			set
			{
				// Returns early when the value is unchanged, so repeated sets leave the child
				// visibility alone.
				if( _IsImageOnly == value )
					return;
				
				_IsImageOnly = value;

				m_addImg.IsVisible = value;
				m_img.IsVisible = !value;
				m_label.IsVisible = !value;
			}
		}

		public bool IsEnabled
		{
			get{ return m_btn.IsEnabled; }
			set{ m_btn.IsEnabled = value; }
		}

		public void UpdateInfo( string img, string text )
		{
			m_img.Source = img;
			m_label.Text = text;
			// The button stays disabled only when both the image and the text are null or empty;
			// either one alone enables it.
			if (string.IsNullOrEmpty (text) && string.IsNullOrEmpty (img)) {
				m_btn.IsEnabled = false;
			} else {
				m_btn.IsEnabled = true;
			}
		}

		public bool EnableLongPress
		{
			get{ return m_btn == null ? false : m_btn.EnableLongPress; }
			set { if (m_btn != null) m_btn.EnableLongPress = value; }
		}
	}
}
