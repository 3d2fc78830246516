/*
 * Builds a modal form for editing one alarm system, binding the text fields straight to the
 * AlarmSystemInfo passed in. Edits therefore change that object itself, not a copy. Each entry
 * carries a FocusedBehavior whose IsFocused property sets the colour of a thin line under the
 * entry, through BoolToColorConverter. The ready toolbar is given a shared close action, and the
 * delete button also calls it. That action fills in a default name if needed, runs the caller's
 * update callback and pops the modal page. The move-to-top and delete buttons change the list held
 * by IAlarmSystemsManager directly, and a secret-code field is added only for the MM350 model.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using MagnuM.Core;

namespace MagnuM
{
    public class AlarmSystemDetailPage : ContentPage
    {
        /// <summary>
        /// Конвертер, преобразующий значения true / false в конкретные цвета.
        /// </summary>
        private class BoolToColorConverter : IValueConverter
        {
            /// <summary>
            /// Returned for false; the page passes the normal input text colour here and the
            /// focused colour as m_trueColor.
            /// </summary>
            private Color m_falseColor;
            private Color m_trueColor;
            public BoolToColorConverter(Color falseColor, Color trueColor)
            {
                m_falseColor = falseColor;
                m_trueColor = trueColor;
            }
            #region Реализация интерфейса IValueConverter

            public object Convert(object value, Type targetType,
                      object parameter, System.Globalization.CultureInfo culture)
            {
                // Unboxing needs a boxed bool: a null value throws NullReferenceException and any
                // other type throws InvalidCastException.
                bool val = (bool)value;
                return val ? m_trueColor : m_falseColor;
            }

            public object ConvertBack(object value, Type targetType,
                      object parameter, System.Globalization.CultureInfo culture)
            {
                // The converter is only used in one-way bindings below, so the reverse direction
                // is rejected rather than mapped back to a bool.
                throw new NotSupportedException();
            }
            #endregion
        }


        public AlarmSystemDetailPage(AlarmSystemInfo info, Action updateCallback)
        {
            // Child views inherit this context once they are placed in Content. The Name, SystemId
            // and SecretCode binding paths therefore resolve against info, and with Entry's
            // default two-way mode they write edits back into it.
            BindingContext = info;

            IAlarmSystemsManager manager = DependencyService.Get<IAlarmSystemsManager>();
            IVisualStyleService visualStyleSettings = DependencyService.Get<IVisualStyleService>();
            // Maps IsFocused to colours: false gives AlarmDetailInputTextColor and true gives
            // AlarmDetailFocusedInputTextColor.
            var colorConverter = new BoolToColorConverter(visualStyleSettings.AlarmDetailInputTextColor, visualStyleSettings.AlarmDetailFocusedInputTextColor);

            BackgroundColor = visualStyleSettings.MainBackgroundColor;
            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // only iOS gets a 20-unit top inset.
            Padding = new Thickness(0, Device.OnPlatform(20f, 0f, 0f), 0, 0);


            //Конвертер, преобразующий значения true / false в цвета View.
            var converter = new BooleanToObjectConverter<Color>
            {
                TrueObject = visualStyleSettings.AlarmDetailFocusedInputTextColor,
                FalseObject = visualStyleSettings.AlarmDetailInputTextColor,
            };

            // Once this is set, later calls to close return at once, so the update callback and
            // PopModalAsync run only once even if close is reached from both ready and delete.
            bool closed = false;
            Action close = async () =>
            {
                if (closed) { return; }
                closed = true;
                // A null or empty name is replaced with the localized default before the caller is
                // notified, so the callback sees a non-empty name.
                if (string.IsNullOrEmpty(info.Name))
                {
                    info.Name = AppResources.NewAlarmSystemName;
                }
                if (updateCallback != null)
                {
                    updateCallback();
                }
                await Navigation.PopModalAsync();
            };


            var readyBtn = new ToolbarView
            {
                ButtonText = AppResources.ReadyBtn,
                ButtonAction = close,
            };


            var systemNameLbl     = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, FontFamily = visualStyleSettings.FontFamily, Text = AppResources.AlarmSystemNameLbl, TextColor = visualStyleSettings.LabelsTextColor };
            var systemNameEntry   = new CustomEntry { HorizontalOptions = LayoutOptions.FillAndExpand, HasBorder = false, BackgroundColor = Color.Transparent };
            systemNameEntry.SetBinding(Entry.TextProperty, "Name");
            // The behavior receives the BooleanToObjectConverter with the same focused and
            // unfocused colours; the separator below reads the behavior's IsFocused.
            var systemNameBehavior = new FocusedBehavior(converter);
            systemNameEntry.Behaviors.Add(systemNameBehavior);

            // Replaces the inherited info context with the behavior, so the IsFocused path below
            // is read from the behavior rather than from info.
            var systemNameSeparator = new BoxView { HeightRequest = 1, MinimumHeightRequest = 1, BindingContext = systemNameBehavior, };
            systemNameSeparator.SetBinding(BoxView.BackgroundColorProperty, "IsFocused", BindingMode.OneWay, colorConverter);

            var systemIdLbl     = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, FontFamily = visualStyleSettings.FontFamily, Text = AppResources.AlarmSystemIMEILbl, TextColor = visualStyleSettings.LabelsTextColor, BackgroundColor = Color.Transparent };   
            var systemIdEntry   = new CustomEntry { HorizontalOptions = LayoutOptions.FillAndExpand, HasBorder = false, BackgroundColor = Color.Transparent, Keyboard = Keyboard.Numeric };
            systemIdEntry.SetBinding(Entry.TextProperty, "SystemId");
            var systemIdBehavior = new FocusedBehavior(converter);
            systemIdEntry.Behaviors.Add(systemIdBehavior);

            var systemIdSeparator = new BoxView { HeightRequest = 1, MinimumHeightRequest = 1, BindingContext = systemIdBehavior };
            systemIdSeparator.SetBinding(BoxView.BackgroundColorProperty, "IsFocused", BindingMode.OneWay, colorConverter);

            // Each label is followed by a nested stack holding its entry and separator. On Android
            // and Windows Phone a spacing of -5.5 pulls the line up under the entry, while iOS
            // uses 3 plus 5 units of top padding; every group gets 15 units below it.
            var layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10), Spacing = 0,
                Children = {
                    systemNameLbl,
                    new StackLayout
                    {
                        Children = {systemNameEntry, systemNameSeparator},
                        Spacing = Device.OnPlatform(3d, -5.5, -5.5),
                        Padding = new Thickness(0, Device.OnPlatform<int>(5, 0, 0), 0, 15),
                    },

                    systemIdLbl,
                    new StackLayout
                    {
                        Children = { systemIdEntry, systemIdSeparator },
                        Spacing = Device.OnPlatform(3d, -5.5, -5.5),
                        Padding = new Thickness(0, Device.OnPlatform<int>(5, 0, 0), 0, 15),
                    },

                }
            }; 
            

            //Устройство MM300N компактное, экран маленький, устройством пользуются только извлеченным из самого устройства чехле. 
            //Поэтому нет смысла хранить на нем секретный код, т.к. никто в чехле им воспользоваться не сможет.
            if (info.Model == EAlarmSystemModel.MM350)
            {
                // Built the same way as the other fields but masked with IsPassword, and appended
                // to the end of layout so it appears after the system id field.
                var secretCodeLbl = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, FontFamily = visualStyleSettings.FontFamily, Text = AppResources.AlarmSystemSecretCodeLbl, TextColor = visualStyleSettings.LabelsTextColor };
                var secretCodeEntry = new CustomEntry { HorizontalOptions = LayoutOptions.FillAndExpand, HasBorder = false, IsPassword = true, BackgroundColor = Color.Transparent };
                secretCodeEntry.SetBinding(Entry.TextProperty, "SecretCode");
                var secretCodeBehavior = new FocusedBehavior(converter);
                secretCodeEntry.Behaviors.Add(secretCodeBehavior);

                var secretCodeSeparator = new BoxView { HeightRequest = 1, MinimumHeightRequest = 1, BindingContext = secretCodeBehavior };
                secretCodeSeparator.SetBinding(BoxView.BackgroundColorProperty, "IsFocused", BindingMode.OneWay, colorConverter);

                layout.Children.Add(secretCodeLbl);
                layout.Children.Add(
                    new StackLayout
                    {
                        Children = { secretCodeEntry, secretCodeSeparator },
                        Spacing = Device.OnPlatform(3d, -5.5, -5.5),
                        Padding = new Thickness(0, Device.OnPlatform<int>(5, 0, 0), 0, 15),
                    });
            }
             

            //Кнопка позволяет выбрать активную систему для того чтобы сделать ее активной при запуске программы.
            var moveToTopBtn = new ExtendedButton 
            { 
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.MoveAlarmToTopBtn,
                FontFamily = visualStyleSettings.FontFamily,
                BorderWidth = 0, BorderRadius = 0,  
                TextColor = visualStyleSettings.ToolbarTextColor,
                BackgroundColor = visualStyleSettings.MainBackgroundColor,
            };
            moveToTopBtn.Clicked += (sender, e) =>
            {
                // IndexOf runs at click time, so the move uses the current position: for example,
                // an entry at index 2 goes to 0 and the entries before it shift down by one. The
                // button then hides because the entry is now first.
                manager.AlarmSystems.Move(manager.AlarmSystems.IndexOf(info), 0);
                moveToTopBtn.IsVisible = false; 
            };
            int index = manager.AlarmSystems.IndexOf(info);
            // Hidden when info is already first (0) or not found in the list (-1).
            if (index == 0 || index == -1)
            {
                moveToTopBtn.IsVisible = false;
            }

            var deleteAlarmSystem = new ExtendedButton
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.RemoveAlarmBtn,
                FontFamily = visualStyleSettings.FontFamily,
                BorderWidth = 0, BorderRadius = 0,
                BackgroundColor = visualStyleSettings.DeleteBtnBackgroundColor,
                TextColor = visualStyleSettings.DeleteBtnTextColor,
            };
            deleteAlarmSystem.Clicked += (sender, e) =>
            {
                // Removes info from the manager's list before closing; close still applies the
                // default name and runs the update callback for the removed object.
                manager.AlarmSystems.Remove(info);
                close();
            };


            var bottomToolbar = new StackLayout
            {
                Children =
                {
                    moveToTopBtn,
                    deleteAlarmSystem,
                }
            };


            // The ready toolbar sits at the top, then the fields, then the move and delete
            // buttons, all in one ScrollView so the stack can scroll when it is taller than the
            // screen.
            Content = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    Children =
                    {
                        readyBtn, 
                        layout,
                        bottomToolbar,
                    }
                    ,
                    VerticalOptions = LayoutOptions.FillAndExpand,HorizontalOptions = LayoutOptions.FillAndExpand,
                },
            };
        }
    }
}
