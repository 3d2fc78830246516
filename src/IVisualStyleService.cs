/*
 * Supplies colors, a font family and a resource prefix for the current VisualStyle. They are
 * grouped by area: general, navigation, personal code entry, alarm system detail and alarm system
 * view. It implements INotifyPropertyChanged, so views bound to these values can refresh when they
 * change.
 */
namespace MagnuM
{
    public interface IVisualStyleService : System.ComponentModel.INotifyPropertyChanged
    {
		VisualStyle Style { get; }

		/// <summary>
		/// General colors for the main background, selected main buttons and placeholders.
		/// </summary>
		Xamarin.Forms.Color MainBackgroundColor { get; }

		Xamarin.Forms.Color MainButtonsSelectedColor { get; }

		Xamarin.Forms.Color PlaceholderColor { get; }

		//navi
		Xamarin.Forms.Color ButtonsBackgroundColor { get; }

		Xamarin.Forms.Color ButtonsSelectedBackgroundColor { get; }

		Xamarin.Forms.Color ButtonsTextColor { get; }

		Xamarin.Forms.Color LabelsTextColor { get; }

		Xamarin.Forms.Color ToolbarBackgroundColor { get; }

		Xamarin.Forms.Color ToolbarTextColor { get; }

		Xamarin.Forms.Color ToolbarImgBackgroundColor { get; }

		Xamarin.Forms.Color MenuButtonsTextColor { get; }

		Xamarin.Forms.Color MenuButtonsSelectedColor { get; }

		//navi

		//EnterPersonalCode
		Xamarin.Forms.Color EnterPersonalCodeCodeTextColor { get; }
		//EnterPersonalCode

		//AlarmSystemViewModel
		Xamarin.Forms.Color AlarmDetailInputTextColor { get; }

		/// <summary>
		/// Kept separate from AlarmDetailInputTextColor, so input text can take another color while
		/// focused.
		/// </summary>
		Xamarin.Forms.Color AlarmDetailFocusedInputTextColor { get; }

		Xamarin.Forms.Color DeleteBtnBackgroundColor { get; }

		Xamarin.Forms.Color DeleteBtnTextColor { get; }

		Xamarin.Forms.Color ListGroupHeaderBackgroundColor { get; }

		Xamarin.Forms.Color ListGroupHeaderTextColor { get; }

		Xamarin.Forms.Color ListTextColor { get; }

		Xamarin.Forms.Color ListSeparatorColor { get; }
		//AlarmSystemViewModel

		//AlarmSystemView
		Xamarin.Forms.Color EnabledTextColor { get; }

		Xamarin.Forms.Color DisabledTextColor { get; }

		/// <summary>
		/// Normal, danger and good form three colors for showing a level.
		/// </summary>
		Xamarin.Forms.Color NormalLevelColor { get; }

		Xamarin.Forms.Color DangerLevelColor { get; }

		Xamarin.Forms.Color GoodLevelColor { get; }
		//AlarmSystemView

		string FontFamily { get; }
		/// <summary>
		/// FontFamily and StyledResourcePrefix are plain strings, so their format is set by the
		/// implementation.
		/// </summary>
		string StyledResourcePrefix { get; }
    }
}
