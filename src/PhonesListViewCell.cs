/*
 * Builds one editable row of the phones list. A transparent, borderless telephone-keyboard entry
 * is two-way bound to the item's Phone. Its placeholder is built from the item's Priority. An icon
 * chosen from the item's group and priority sits beside it, and a thin separator runs below. A
 * focus behavior picks between two input text colors from the style service, and the nested
 * converter builds the icon name.
 */
using System;
using Xamarin.Forms;
using MagnuM.Core;

namespace MagnuM
{
	public class PhonesListViewCell : ViewCell
	{
		public PhonesListViewCell()
		{
            var visualStyleService = DependencyService.Get<IVisualStyleService>();

            #region row view

            var iconimg = new Image { HorizontalOptions = LayoutOptions.End};
            // The "." path binds the whole phone item rather than one property, because the icon
            // name needs both GroupType and Priority.
            iconimg.SetBinding(Image.SourceProperty, ".", BindingMode.Default, new PhoneToImgSourceConverter());

            //phone
            var phoneEntry = new CustomEntry
            {
                HeightRequest = Device.OnPlatform(26, 40, 35),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                HasBorder = false,
                Keyboard = Keyboard.Telephone,
                PlaceholderTextColor = visualStyleService.PlaceholderColor
            };

            // Maps true to the focused input color and false to the normal input color.
            var booleanToColorConverter = new BooleanToObjectConverter<Color>
            {
                TrueObject = visualStyleService.AlarmDetailFocusedInputTextColor,
                FalseObject = visualStyleService.AlarmDetailInputTextColor
            };

            // One behavior instance, holding this converter, is created per cell and attached only
            // to this cell's entry.
            var focusedBehavior = new FocusedBehavior(booleanToColorConverter);

            phoneEntry.Behaviors.Add(focusedBehavior);
            // TwoWay writes the user's edits back into the bound item's Phone property.
            phoneEntry.SetBinding(CustomEntry.TextProperty, "Phone", BindingMode.TwoWay);
            // The format string fills {0} with Priority. For example, a priority of 2 gives the
            // placeholder AppResources.EnterPhone followed by " 2".
            phoneEntry.SetBinding(CustomEntry.PlaceholderProperty, "Priority", BindingMode.Default, null, AppResources.EnterPhone + " {0}");
            var phoneStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 30,
                Padding = 0,
                Children =
                {
                    phoneEntry,
                    iconimg
                }
            };

            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = visualStyleService.MainBackgroundColor,
                Spacing = 0,
                Padding = new Thickness(30,Device.OnPlatform(0,0,0),30, 0),
                Children =
                {
                    phoneStackLayout,
                    new BoxView
                    {
                        BackgroundColor = visualStyleService.ListSeparatorColor,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 0.5,
                        MinimumHeightRequest = 0.5
                    }
                }
            };

			#endregion

			// Spacing 0 keeps the separator directly under the entry row.
			View = stackLayout;
		}

		#region MyClassConverter

		/// <summary>
		/// Converts a phone item to its image source name
		/// </summary>
		private class PhoneToImgSourceConverter : IValueConverter
		{
			#region Contructors

			public PhoneToImgSourceConverter()
			{
			}

			#endregion

			#region IValueConverter

			/// <summary>
			/// Builds an image name in the form phoneGroup_{group name}_{priority}.
			/// </summary>
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// A null item produces no image source instead of an exception.
				if (value == null)
					return null;
				
                var eType = value.To<BasePhoneItem>().GroupType;

                // For example, an item with GroupType VoiceNotification and Priority 1 gives
                // "phoneGroup_VoiceNotification_1". A GroupType that is not a defined member
                // leaves the middle part empty.
                return "phoneGroup_" + Enum.GetName(typeof(EPhoneGroupType), eType) +  "_" + value.To<BasePhoneItem>().Priority;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// One-way only, because the icon is never edited.
				throw new NotImplementedException();
			}

			#endregion
		}

        #endregion
    }
}
