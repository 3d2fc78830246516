/*
 * Recolors an Entry's text by its focus state. FocusedBehavior listens to the entry's focus
 * events, stores the state in the bindable IsFocused, and asks a BooleanToObjectConverter<Color>
 * for the color, which returns one of two preset objects for a boolean.
 */
using System;

using Xamarin.Forms;
using System.Globalization;

namespace MagnuM
{
	public class FocusedBehavior : Behavior<Entry>
	{
		BooleanToObjectConverter<Color> m_colorConverter;

		public FocusedBehavior(BooleanToObjectConverter<Color> converter)
		{
			m_colorConverter = converter;
		}

		public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create<FocusedBehavior, bool>(p => p.IsFocused, false, BindingMode.OneWay);

		public bool IsFocused
		{
			get { return (bool)GetValue(IsFocusedProperty); }
			set { SetValue(IsFocusedProperty, value); }
		}

		protected override void OnAttachedTo(Entry bindable)
		{
			bindable.Focused += bindable_Focused;
			bindable.Unfocused += bindable_Focused;

			// Runs the handler once at attach time, so the initial color and IsFocused match the
			// entry's current state before any focus event arrives.
			bindable_Focused(bindable, new FocusEventArgs (bindable, bindable.IsFocused));
		}

		/// <summary>
		/// One handler serves both events. The converter gets the negated flag, so TrueObject
		/// colors an unfocused entry and FalseObject a focused one.
		/// </summary>
		protected virtual void bindable_Focused(object sender, FocusEventArgs e)
		{
			IsFocused = e.IsFocused;
			((Entry)sender).TextColor = (Color)m_colorConverter.Convert (!IsFocused, typeof(Entry), null, CultureInfo.CurrentCulture);
		}

		protected override void OnDetachingFrom(Entry bindable)
		{
			bindable.Focused -= bindable_Focused;
			bindable.Unfocused -= bindable_Focused;
		}
	}

    public class BooleanToObjectConverter<T> : IValueConverter
    {
        public BooleanToObjectConverter()
        {
        }

        public T FalseObject { get; set; }
        public T TrueObject { get; set; }

        public object Convert(object value, Type targetType, object parameter,
                    System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                    System.Globalization.CultureInfo culture)
        {
            return ((T)value).Equals(TrueObject);
        }
    }
}
