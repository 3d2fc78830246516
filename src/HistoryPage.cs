/*
 * Shows the connected alarm system's alarm history or its tracker events in one list, with a
 * toolbar of tab buttons and a back button that pops the modal stack. The constructor builds the
 * list, a no-data label and one item template per tab, then calls SetActiveType. That method
 * points the list's template and its ItemsSource and IsVisible bindings at the system's History or
 * Events collection. Only an MM350 gets the two tabs and opens on alarms; other models open on
 * events. For a non-demo system, each OnAppearing fetches tracker events with the key built in the
 * constructor and refills Events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Xamarin.Forms;

using Application = Xamarin.Forms.Application;

using MagnuM.Core;
using RestSharp;

namespace MagnuM
{
    public class HistoryPage : ContentPage
    {
        #region private views

        /// <summary>
        /// One cell template per tab; SetActiveType swaps them on the list together with the
        /// bindings, so a template always matches the collection it shows.
        /// </summary>
        private DataTemplate m_listTemplateAlarm;
        private DataTemplate m_listTemplateNavi;
        private ExtendedListView m_list;
        /// <summary>
        /// Shown instead of the list when the bound collection is null or empty; the two converters
        /// give it and the list opposite visibility.
        /// </summary>
        private View m_empty;

        private ImageButton btnAlarm;
        private ImageButton btnEvent;

        /// <summary>
        /// Thin underline bars under the tab buttons; the active tab's bar is green and the other
        /// takes the menu selection colour.
        /// </summary>
        private BoxView currentTab1;
        private BoxView currentTab2;

        #endregion

        /// <summary>
        /// Key sent with the tracker event request; it stays null for a demo system, whose
        /// OnAppearing returns before using it.
        /// </summary>
        private string skey;

        public HistoryPage()
        {
            // Демо-режим
            var alarmSystemsManager = DependencyService.Get<IAlarmSystemsManager>();

            // The model decides both whether the tab buttons are added and which tab the page
            // opens on.
            var amodel = alarmSystemsManager.ConnectedAlarmSystem.Info.Model;

            if (!alarmSystemsManager.ConnectedAlarmSystem.Info.IsDemo)
            {
                var systemId = alarmSystemsManager.ConnectedAlarmSystem.Info.SystemId;


                // The key is the Base64 of the UTF-8 bytes of the system id; for example an id
                // "AB" gives bytes 0x41 0x42 and the key "QUI=".
                var bytes = Encoding.UTF8.GetBytes(systemId);
                skey = Convert.ToBase64String(bytes); 
            }

            var visualStyle = DependencyService.Get<IVisualStyleService>();

            BackgroundColor = visualStyle.MainBackgroundColor;

            var stack1 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };

            // История

            m_list = new ExtendedListView
            {
                ItemsSource = DependencyService.Get<IAlarmSystemsManager>().ConnectedAlarmSystem.History,
                IsSelectable = false,
                SeparatorVisibility = SeparatorVisibility.None
            };

            m_empty = new Label()
            {
                Text = AppResources.NoData,
                TextColor = Color.Gray,
                FontSize = 30
            };


            // Alarm rows use HistoryListViewCell; event rows are built in code below from each
            // item's Date and Description.
            m_listTemplateAlarm = new DataTemplate(typeof(HistoryListViewCell));

            m_listTemplateNavi = new DataTemplate(() =>
            {
                var labelDate = new Label
                {
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Black,
                    MinimumWidthRequest = 45
                };
                // Shows the date on one line as day/month/two-digit year, and the hour without a
                // leading zero plus minutes on the next.
                labelDate.SetBinding(Label.TextProperty, "Date", stringFormat: "{0:dd/MM/yy\n H:mm}");

                var labelText = new Label
                {
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Black
                };
                labelText.SetBinding(Label.TextProperty, "Description");


                var viewCell = new ViewCell();

                var viewCellLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 0)
                };

                viewCellLayout.Children.Add(labelDate);
                viewCellLayout.Children.Add(labelText);

                viewCell.View = viewCellLayout;

                return viewCell;
            });


            btnAlarm = new ImageButton
            {
                Image = "hystory_btn_alarm",
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,

                // висота зображення кнопки залежить від апаратної платформи
                HeightRequest = Device.OnPlatform(30, 40, 45),

                // висота кнопки с залежить від апаратної платформи
                MinimumHeightRequest = Device.OnPlatform(30, 40, 45),
                FontSize = 11.60,
                HorizontalOptions = LayoutOptions.Center
            };

            // The handler uses currentTab1 and currentTab2, which are assigned further down; that
            // works because no click can arrive before the constructor has finished.
            btnAlarm.Clicked += (sender, e) =>
            {
                SetActiveType(EHistoryType.Alarm);

                // currentTab1 sits under the alarm button, so green marks the alarm tab as active.
                currentTab1.BackgroundColor = Color.Green;
                currentTab2.BackgroundColor = visualStyle.MenuButtonsSelectedColor;
            };


            btnEvent = new ImageButton
            {
                Image = "hystory_btn_event",
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,

                // висота зображення кнопки залежить від апаратної платформи
                HeightRequest = Device.OnPlatform(30, 40, 45),

                // висота кнопки с залежить від апаратної платформи
                MinimumHeightRequest = Device.OnPlatform(30, 40, 45),
                FontSize = 11.60,
                HorizontalOptions = LayoutOptions.Center
            };

            btnEvent.Clicked += (sender, e) =>
            {
                SetActiveType(EHistoryType.Navi);

                currentTab1.BackgroundColor = visualStyle.MenuButtonsSelectedColor;
                currentTab2.BackgroundColor = Color.Green;
            };


            var btnPagePrevButton = new Button
            {
                Text = AppResources.Back,
                BackgroundColor = visualStyle.ButtonsBackgroundColor,
                TextColor = visualStyle.ButtonsTextColor,
                WidthRequest = Device.OnPlatform(70, 80, 80),
                BorderRadius = 0
            };


            // Starts green because an MM350 opens on the alarm tab; for other models neither bar
            // is added to the layout.
            currentTab1 = new BoxView
            {
                BackgroundColor = Color.Green,
                HeightRequest = 2,
                MinimumHeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };


            currentTab2 = new BoxView
            {
                BackgroundColor = visualStyle.MenuButtonsSelectedColor,
                HeightRequest = 2,
                MinimumHeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Without these tab buttons, models other than MM350 have no way to leave the events
            // tab.
            if (amodel == EAlarmSystemModel.MM350)
            {
                stack1.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Spacing = 5,
                    Children =
                    {
                        btnAlarm,           
                        currentTab1
                    }
                });


                stack1.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Spacing = 5,
                    Children =
                    {
                        btnEvent,          
                        currentTab2
                    }
                });
            }

            // EndAndExpand pushes the back button to the right end of the toolbar.
            stack1.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children = { btnPagePrevButton }
            });

            btnPagePrevButton.Clicked += (sender, e) =>
            {
                // The back button pops the modal stack, so the page is meant to be shown with a
                // modal push.
                Navigation.PopModalAsync();
            };

            stack1.BackgroundColor = visualStyle.ToolbarBackgroundColor;

            // отступ под статус бар
            Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);

            // Toolbar first, then the list and the no-data label, of which only one is visible at
            // a time once the bindings are set.
            var layout = new StackLayout
            {
                Children =
                {              
                    stack1,
                    m_list,
                    m_empty
                }
            };

            // Runs after both views and templates exist; the ItemsSource assigned directly to the
            // list above is replaced here by a binding.
            if (amodel == EAlarmSystemModel.MM350)
            {
                SetActiveType(EHistoryType.Alarm);
            }
            else
            {
                SetActiveType(EHistoryType.Navi);
            }

            Content = layout;
        }

        /// <summary>
        /// Undefined is the default of _prevActiveType, so the first SetActiveType call never hits
        /// the same-type guard.
        /// </summary>
        enum EHistoryType
        {
            Undefined = 0,
            Alarm,
            Navi
        }

        /// <summary>
        /// The tab whose bindings are currently applied; OnAppearing resets it to force a rebind.
        /// </summary>
        private EHistoryType _prevActiveType;

        /// <summary>
        /// Applies a tab by pointing the list template and three bindings at one collection path of
        /// the connected system. Nothing in the method awaits.
        /// </summary>
        async void SetActiveType(EHistoryType type)
        {
            // Clicking the already active tab returns here, so bindings are not rebuilt
            // needlessly.
            if (_prevActiveType == type)
            {
                return;
            }

            var am = DependencyService.Get<IAlarmSystemsManager>();

            var alarmSystem = am.ConnectedAlarmSystem;
            // Both contexts are set on every call, before the bindings, so the "History" and
            // "Events" paths resolve against whichever system is connected now.
            m_empty.BindingContext = alarmSystem;
            m_list.BindingContext = alarmSystem;

            if (type == EHistoryType.Alarm)
            {
                m_list.ItemTemplate = m_listTemplateAlarm;
                // The old ItemsSource binding is removed first, so the list follows only the new
                // path.
                m_list.RemoveBinding(ListView.ItemsSourceProperty);
                m_list.SetBinding(ListView.ItemsSourceProperty, "History");


                m_empty.RemoveBinding(VisualElement.IsVisibleProperty);
                m_list.RemoveBinding(VisualElement.IsVisibleProperty);

                // The same path feeds both converters; an empty or null History shows the label
                // and hides the list, a non-empty one does the reverse.
                m_empty.SetBinding(VisualElement.IsVisibleProperty, "History", converter: new ViewEmptyIsVisibleConverter());
                m_list.SetBinding(VisualElement.IsVisibleProperty, "History", converter: new ViewListIsVisibleConverter());


            }
            else if (type == EHistoryType.Navi)
            {
                m_list.ItemTemplate = m_listTemplateNavi;

                m_list.RemoveBinding(ListView.ItemsSourceProperty);
                // Events is what OnAppearing refills from the tracker request.
                m_list.SetBinding(ListView.ItemsSourceProperty, "Events");

                m_empty.RemoveBinding(VisualElement.IsVisibleProperty);
                m_list.RemoveBinding(VisualElement.IsVisibleProperty);

                m_empty.SetBinding(VisualElement.IsVisibleProperty, "Events", converter: new ViewEmptyIsVisibleConverter());
                m_list.SetBinding(VisualElement.IsVisibleProperty, "Events", converter: new ViewListIsVisibleConverter());
            }

            // Recorded only after the bindings are in place, so the guard reflects what is
            // actually applied.
            _prevActiveType = type;
        }


        /// <summary>
        /// Only forwards to the base class; nothing is torn down when the page hides.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Each time the page appears, tracker events are requested for real systems and put into
        /// the system's events.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var naviService = DependencyService.Get<INaviService>();
            var am = DependencyService.Get<IAlarmSystemsManager>();

            // Demo systems keep whatever Events already holds and skip the network request.
            if (am.ConnectedAlarmSystem.Info.IsDemo)
            {
                return;
            }

            var result = await naviService.GetTrackerEventAsync(skey);
            // On a failed request, Events is left unchanged and the list keeps showing the
            // previous events.
            if (result.State == ENOpResultState.Succes && am.ConnectedAlarmSystem != null)
            {
                // Clearing first makes Events hold exactly the fetched events instead of piling up
                // copies over repeated appearances.
                am.ConnectedAlarmSystem.Events.Clear();
                // Tracker dates are converted to local time before display.
                foreach (var trackerEvent in result.Result)
                    am.ConnectedAlarmSystem.Events.Add(new AlarmSystemEvent(trackerEvent.Date.ToLocalTime(), trackerEvent.Text));

                // The tab's bindings read the events when they are set, so an open events tab is
                // set again.
                if (_prevActiveType == EHistoryType.Navi)
                {
                    // Example: with the events tab open, _prevActiveType is Navi; setting it to
                    // Undefined lets the next call pass the same-type guard and rebind.
                    _prevActiveType = EHistoryType.Undefined;
                    SetActiveType(EHistoryType.Navi);
                }
            }
        }

        /// <summary>
        /// Turns a bound collection into the no-data label's visibility: true for null or zero
        /// items, false otherwise.
        /// </summary>
        private class ViewEmptyIsVisibleConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A bound value that is not an IList throws InvalidCastException here.
                var history = (IList)value;
                if (history == null)
                {
                    return true;
                }

                if (history.Count > 0)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// The IsVisible bindings only carry values from the collection to the view, so the
            /// reverse conversion is not supported.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        private class ViewListIsVisibleConverter : IValueConverter
        {
            /// <summary>
            /// Mirror of the label converter: the list is visible only when the collection is
            /// non-null and has at least one item.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var history = (IList)value;
                if (history == null)
                {
                    return false;
                }

                if (history.Count > 0)
                {
                    return true;
                }

                return false;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
