/*
 * Small Xamarin.Forms views and helpers shared by the pages. ToolbarView and the level views take
 * colours and font from IVisualStyleService once, when they are constructed. The level views
 * reformat their label through the static OnLevelChanged callback. AlarmStateIndicatorView uses
 * AlarmStateConverter to turn a bound raw ulong State into one of three icons. LayoutContainer
 * keeps the content of a page at full size and remembers which views it lays over it, so HideAll
 * removes exactly those.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MagnuM.Core
{
    /// <summary>
    /// An entry whose border and placeholder colour the platform draws.
    /// </summary>
    public class CustomEntry : Entry
    {
        public bool HasBorder { get; set; }

        /// <summary>
        /// Another name for Entry.PlaceholderColor; both read and write the same value.
        /// </summary>
        public Color PlaceholderTextColor
        {
            get { return PlaceholderColor; }
            set { PlaceholderColor = value; }
        }
    }

    /// <summary>
    /// The bar at the top of a page, with one button.
    /// </summary>
    public class ToolbarView : ContentView
    {
        private readonly Button m_button;

        public ToolbarView()
        {
            // Colours and font are copied once here, so a later change in the style service does
            // not reach a toolbar that already exists.
            var visualStyle = DependencyService.Get<IVisualStyleService>();

            m_button = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                TextColor = visualStyle.ToolbarTextColor,
                FontFamily = visualStyle.FontFamily,
            };
            // ButtonAction is read at click time, so it may be set after construction; a click
            // with none set does nothing.
            m_button.Clicked += (sender, e) => ButtonAction?.Invoke();

            BackgroundColor = visualStyle.ToolbarBackgroundColor;
            Content = m_button;
        }

        public string ButtonText
        {
            get { return m_button.Text; }
            set { m_button.Text = value; }
        }

        public Action ButtonAction { get; set; }
    }

    /// <summary>
    /// Holds a page's content and shows views over it, each where its constraints put it.
    /// </summary>
    public class LayoutContainer : RelativeLayout
    {
        private readonly List<View> m_modalViews = new List<View>();

        public LayoutContainer(View content)
        {
            // The content is pinned at the origin with the parent's width and height, so it always
            // fills the container beneath any overlay.
            Children.Add(content, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
        }

        public void ShowModalView(View view, Constraint x, Constraint y, Constraint width, Constraint height)
        {
            // Tracked apart from Children so HideAll removes only views added here and never the
            // content.
            m_modalViews.Add(view);
            Children.Add(view, x, y, width, height);
        }

        public void HideAll()
        {
            // Removes every view added through ShowModalView and then forgets them; the content
            // stays, and with none shown nothing happens.
            foreach (var view in m_modalViews)
                Children.Remove(view);
            m_modalViews.Clear();
        }
    }

    /// <summary>
    /// The items of one group of a grouped list, under their key.
    /// </summary>
    public class ListViewGroup<TKey, TItem> : ObservableCollection<TItem>
    {
        /// <summary>
        /// base(items) copies the sequence once; later changes to the source sequence are not seen
        /// by the group.
        /// </summary>
        public ListViewGroup(TKey key, IEnumerable<TItem> items) : base(items)
        {
            Key = key;
        }

        public TKey Key { get; private set; }
    }

    /// <summary>
    /// A thin line between views.
    /// </summary>
    public class LineSeparatorView : BoxView
    {
        public enum SeparatorOrientations
        {
            Horizontal,
            Vertical
        }

        private SeparatorOrientations m_orientation;
        private double m_length;

        public SeparatorOrientations SeparatorOrientation
        {
            get { return m_orientation; }
            set { m_orientation = value; UpdateSize(); }
        }

        public Color SeparatorColor
        {
            get { return Color; }
            set { Color = value; }
        }

        /// <summary>
        /// The thickness of the line across its orientation.
        /// </summary>
        public double FixedSeparatorLenght
        {
            get { return m_length; }
            set { m_length = value; UpdateSize(); }
        }

        /// <summary>
        /// Both setters call this, so orientation and thickness may be set in either order. As an
        /// example, Vertical with length 1 requests width 1 and fills vertically, and Horizontal
        /// requests height 1 and fills horizontally.
        /// </summary>
        private void UpdateSize()
        {
            if (m_orientation == SeparatorOrientations.Vertical)
            {
                WidthRequest = m_length;
                VerticalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                HeightRequest = m_length;
                HorizontalOptions = LayoutOptions.FillAndExpand;
            }
        }
    }

    /// <summary>
    /// Shows a level as text; the subclasses name the level and its format.
    /// </summary>
    public abstract class LevelTextView : ContentView
    {
        private readonly Label m_label;

        protected LevelTextView()
        {
            var visualStyle = DependencyService.Get<IVisualStyleService>();
            m_label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = visualStyle.LabelsTextColor,
                FontFamily = visualStyle.FontFamily,
            };
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Content = m_label;
        }

        /// <summary>
        /// Shared propertyChanged callback of the bindable properties of the subclasses; it casts
        /// to LevelTextView and lets the subclass's FormatLevel produce the text.
        /// </summary>
        protected static void OnLevelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (LevelTextView)bindable;
            view.m_label.Text = view.FormatLevel(newValue);
        }

        protected abstract string FormatLevel(object level);
    }

    public class BateryLevelView : LevelTextView
    {
        public static readonly BindableProperty EnergyLevelProperty =
            BindableProperty.Create(nameof(EnergyLevel), typeof(int), typeof(BateryLevelView), 0, propertyChanged: OnLevelChanged);

        public BateryLevelView()
        {
            // A bindable property's callback does not fire for its default value, so each
            // constructor formats the first text itself. The base constructor has already created
            // the label, so the EnergyLevel default of 0 is formatted straight away.
            OnLevelChanged(this, null, EnergyLevel);
        }

        public int EnergyLevel
        {
            get { return (int)GetValue(EnergyLevelProperty); }
            set { SetValue(EnergyLevelProperty, value); }
        }

        protected override string FormatLevel(object level)
        {
            return string.Format(AppResources.BatteryLevelFormat, level);
        }
    }

    public class BalanceLevelView : LevelTextView
    {
        /// <summary>
        /// The default must be a float to match typeof(float), hence 0f rather than 0;
        /// VoltageLevelProperty follows the same rule.
        /// </summary>
        public static readonly BindableProperty BalanceLevelProperty =
            BindableProperty.Create(nameof(BalanceLevel), typeof(float), typeof(BalanceLevelView), 0f, propertyChanged: OnLevelChanged);

        public BalanceLevelView()
        {
            OnLevelChanged(this, null, BalanceLevel);
        }

        public float BalanceLevel
        {
            get { return (float)GetValue(BalanceLevelProperty); }
            set { SetValue(BalanceLevelProperty, value); }
        }

        protected override string FormatLevel(object level)
        {
            return string.Format(AppResources.BalanceLevelFormat, level);
        }
    }

    public class VoltageLevelView : LevelTextView
    {
        public static readonly BindableProperty VoltageLevelProperty =
            BindableProperty.Create(nameof(VoltageLevel), typeof(float), typeof(VoltageLevelView), 0f, propertyChanged: OnLevelChanged);

        public VoltageLevelView()
        {
            OnLevelChanged(this, null, VoltageLevel);
        }

        public float VoltageLevel
        {
            get { return (float)GetValue(VoltageLevelProperty); }
            set { SetValue(VoltageLevelProperty, value); }
        }

        protected override string FormatLevel(object level)
        {
            return string.Format(AppResources.VoltageLevelFormat, level);
        }
    }

    /// <summary>
    /// Converts a system's raw State to what a view shows for it.
    /// </summary>
    public class AlarmStateConverter<T> : IValueConverter
    {
        private readonly Func<ulong, T> m_convert;

        public AlarmStateConverter(Func<ulong, T> convert)
        {
            m_convert = convert;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a boxed ulong, null included, gives default(T), which for
            // IndicatorState is Default.
            return value is ulong ? m_convert((ulong)value) : default(T);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Usable only for one-way bindings; a binding that writes back throws here.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// An icon with a default, an active and a second active image. Created with a non-zero
    /// mask, it binds its state to the "State" bit of that mask itself.
    /// </summary>
    public class AlarmStateIndicatorView : Image
    {
        public enum IndicatorState
        {
            Default,
            Active,
            Active_2
        }

        public static readonly BindableProperty StateProperty =
            BindableProperty.Create(nameof(State), typeof(IndicatorState), typeof(AlarmStateIndicatorView), IndicatorState.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((AlarmStateIndicatorView)bindable).UpdateSource());

        private string m_defaultSource;
        private string m_activeSource;
        private string m_active2Source;

        /// <summary>
        /// With mask 0 no binding is made, and State changes only when set directly. Otherwise the
        /// path "State" is read from the BindingContext, and Is(mask) picks Active or Default, so
        /// Active_2 only ever comes from setting State directly.
        /// </summary>
        public AlarmStateIndicatorView(ulong mask)
        {
            if (mask != 0)
            {
                this.SetBinding(StateProperty, "State", converter: new AlarmStateConverter<IndicatorState>(state =>
                    state.Is(mask) ? IndicatorState.Active : IndicatorState.Default));
            }
        }

        public IndicatorState State
        {
            get { return (IndicatorState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public string DefaultSource
        {
            get { return m_defaultSource; }
            set { m_defaultSource = value; UpdateSource(); }
        }

        public string ActiveSource
        {
            get { return m_activeSource; }
            set { m_activeSource = value; UpdateSource(); }
        }

        public string Active_2_Source
        {
            get { return m_active2Source; }
            set { m_active2Source = value; UpdateSource(); }
        }

        private void UpdateSource()
        {
            // Falls back to the default source for the Default state; a string assigned to Source
            // becomes an ImageSource by implicit conversion.
            var source = m_defaultSource;
            if (State == IndicatorState.Active)
                source = m_activeSource;
            else if (State == IndicatorState.Active_2)
                source = m_active2Source;
            Source = source;
        }
    }
}
