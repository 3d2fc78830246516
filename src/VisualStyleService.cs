/*
 * Supplies the app's fixed colors, a font family name and a resource-name prefix built from the
 * current visual style, and registers the class with the Xamarin.Forms DependencyService through
 * the assembly attribute. _Style is the only field: setting Style to a different value raises
 * PropertyChanged, and StyledResourcePrefix reads it on each call. None of the color or font
 * getters read Style, so changing it changes none of their values.
 */
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

[assembly: Xamarin.Forms.Dependency(typeof(MagnuM.VisualStyleService))]

namespace MagnuM
{
    public class VisualStyleService : IVisualStyleService, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Style; until it is set, it holds the enum's zero value.
        /// </summary>
        private VisualStyle _Style;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// DependencyService creates the instance through this public parameterless constructor.
        /// </summary>
        public VisualStyleService()
        {
        }

        public VisualStyle Style
        {
            get
            {
                return _Style;
            }

            set
            {
                // Assigning the current value returns early, so listeners are not told about a
                // change that did not happen.
                if (_Style == value)
                    return;
                _Style = value;
                // The explicit "Style" is the same name that CallerMemberName would supply from
                // this setter.
                OnPropertyChanged("Style");
            }
        }

        public Color MainBackgroundColor
        {
            get
            {
                // FromHex parses the string on every read, so each call builds a new but equal
                // Color; a six-digit string gives a fully opaque color.
                return Color.FromHex("ffffff");
            }
        }

        public Color MainButtonsSelectedColor
        {
            get
            {
                return Color.FromHex("e8e8e8");
            }
        }
        public Color PlaceholderColor
        {
            get
            {
                return Color.FromHex("c9c9c9");
            }
        }

        public Color ButtonsBackgroundColor
        {
            get
            {
                return Color.FromHex("01c675");
            }
        }

        public Color ButtonsSelectedBackgroundColor
        {
            get
            {
                // Built from byte components rather than hex; FromRgb with integers treats each as
                // a 0 to 255 channel value.
                return Color.FromRgb(28, 131, 63);
            }
        }

        public Color ButtonsTextColor
        {
            get
            {
                return Color.White;
            }
        }

        public Color LabelsTextColor
        {
            get
            {
                return Color.FromHex("636363");
            }
        }

        public Color ToolbarBackgroundColor
        {
            get
            {
                // FromHex ignores letter case, so "E8E8E8" here and "e8e8e8" in
                // MainButtonsSelectedColor give the same color.
                return Color.FromHex("E8E8E8");
            }
        }

        public Color NormalLevelColor
        {
            get
            {
                return Color.FromRgb(194, 194, 194);
            }
        }

        public Color DangerLevelColor
        {
            get
            {
                return Color.Red;
            }
        }

        public Color GoodLevelColor
        {
            get
            {
                return Color.FromHex("00C770");
            }
        }

        public Color ListTextColor
        {
            get
            {
                return Color.FromHex("333333");
            }
        }

        public Color ToolbarTextColor
        {
            get
            {
                return Color.FromHex("636363");
            }
        }

        public Color ToolbarImgBackgroundColor
        {
            get
            {
                return Color.FromHex("999999");
            }
        }

        public Color MenuButtonsTextColor
        {
            get
            {
                return Color.FromHex("666666");
            }
        }

        public Color MenuButtonsSelectedColor
        {
            get
            {
                return Color.FromHex("E8E8E8");
            }
        }

        public Color EnterPersonalCodeCodeTextColor
        {
            get
            {
                return Color.FromHex("01c675");
            }
        }

        public Color AlarmDetailInputTextColor
        {
            get
            {
                return Color.FromHex("666666");
            }
        }

        public Color AlarmDetailFocusedInputTextColor
        {
            get
            {
                return Color.FromHex("c9c9c9");
            }
        }

        public Color DeleteBtnBackgroundColor
        {
            get
            {
                return Color.Red;
            }
        }

        public Color DeleteBtnTextColor
        {
            get
            {
                return Color.White;
            }
        }

        public Color ListGroupHeaderBackgroundColor
        {
            get
            {
                return Color.FromHex("E8E8E8");
            }
        }

        public Color ListGroupHeaderTextColor
        {
            get
            {
                return Color.FromHex("666666");
            }
        }

        public Color ListSeparatorColor
        {
            get
            {
                return Color.FromHex("999999");
            }
        }

        public Color EnabledTextColor
        {
            get
            {
                return Color.FromHex("333333");
            }
        }

        public Color DisabledTextColor
        {
            get
            {
                return Color.FromHex("cccccc");
            }
        }

        public string FontFamily
        {
            get
            {
                return "Open Sans";
            }
        }

        public string StyledResourcePrefix
        {
            get
            {
                // GetName yields the enum member's name, so a member named X gives "X_"; for a
                // value the enum does not define, GetName returns null and the result is just "_".
                return System.Enum.GetName(typeof(VisualStyle), Style) + "_";
            }
        }

        /// <summary>
        /// When no name is passed, the compiler fills in the calling member's name.
        /// </summary>
        void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // Copying the event to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a NullReferenceException.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
