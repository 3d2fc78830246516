/*
 * Builds the list row for one history entry: a title label and an icon, both bound to the entry's
 * "Type" value through converters, sit side by side above a thin separator line. The font and
 * colors come from the visual style service.
 */
using System;
using Xamarin.Forms;

namespace MagnuM
{
	public class HistoryListViewCell : ViewCell
	{
		public HistoryListViewCell()
		{
            // The style service is resolved once per cell, and every font and color below is read
            // from it when the cell is built.
            var visualStyleService = DependencyService.Get<IVisualStyleService>();

            var typeLabel = new ExtendedLabel
            {
                FontFamily = visualStyleService.FontFamily,
                TextColor = visualStyleService.ListGroupHeaderTextColor,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            typeLabel.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;

            // The title converter turns the bound EHistoryType into localized text. Types it has
            // no case for show their enum member name.
            typeLabel.SetBinding(Label.TextProperty, "Type", BindingMode.Default, new HistoryTypeToTitleConverter());

            var typeImage = new Image { HorizontalOptions = LayoutOptions.End };
            // The icon is bound to the same "Type" value, but through the image converter.
            typeImage.SetBinding(Image.SourceProperty, "Type", BindingMode.Default, new HistoryTypeToImageConverter());
            typeImage.HeightRequest = 35;



			#region row view

            // Spacing 0 puts the half-unit BoxView separator directly under the label and icon
            // row, with no gap between them.
            var historyStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = visualStyleService.MainBackgroundColor,
                Padding = new Thickness(25,0),
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = 
                        {
                            typeLabel,
                            typeImage
                        }
                    },
                    new BoxView
                    {
                        BackgroundColor = visualStyleService.ListSeparatorColor,
                        HeightRequest = 0.5,
                        MinimumHeightRequest = 0.5,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    }
                }
            };
			#endregion

			// The whole stack becomes the cell's view, so each row has the style service's main
			// background color.
			View = historyStackLayout;
		}
	}
}
