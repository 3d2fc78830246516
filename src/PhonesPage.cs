/*
 * Shows the connected alarm system's phone numbers as a list grouped by EPhoneGroupType, with a
 * toolbar "Ready" button above it. The items are grouped with LINQ, and each group header turns
 * its key into localized text through the nested converter. Rows are PhonesListViewCell instances,
 * which edit the phone items in place. Pressing Ready closes the modal page and then sends the
 * SavePhones command through the alarm systems manager.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using System.Collections.ObjectModel;
using MagnuM.Core;

namespace MagnuM
{
	public class PhonesPage : ContentPage
	{
		/// <summary>
		/// Holds the container that wraps the main layout and becomes the page content.
		/// </summary>
		private readonly LayoutContainer m_layoutContainer;

		public PhonesPage()
		{
			var visualStyleService = DependencyService.Get<IVisualStyleService>();

			var manager = DependencyService.Get<IAlarmSystemsManager>();

			BackgroundColor = visualStyleService.MainBackgroundColor;

			// This flag is captured by the button's lambda and lives as long as the page. Once it
			// is set, later presses do nothing, so the pop and the save run at most once.
			var canceled = false;

            ToolbarView topView = new ToolbarView
            {
                ButtonText = AppResources.ReadyBtn,
                ButtonAction = async () => {
                            // The flag is checked and set before the first await, so a second tap
                            // that arrives during the awaits returns here.
                            if (canceled) return;


                            canceled = true;//hack for android button doubleclicking

                            // The modal page is closed first. SavePhones is sent only after the
                            // pop completes.
                            await Navigation.PopModalAsync();

                            // The save is issued after the row entries have written their text
                            // back into the phone items through their two-way bindings.
                            await manager.ExecuteCommandAsync(EMotoCommands.SavePhones);
                        }
            };

			var phonesListView = new ExtendedListView
			{
				IsSelectable = false,
				SeparatorVisibility = SeparatorVisibility.None
			};

			var headerTemplate = new DataTemplate(typeof(ListGroupHeaderCell));
			// Each group's "Key" is its EPhoneGroupType, which the converter turns into header
			// text.
			headerTemplate.SetBinding(ListGroupHeaderCell.TextProperty, new Binding("Key", converter: new PhoneGroupTypeToTextConverter()));
			phonesListView.GroupHeaderTemplate = headerTemplate;
			phonesListView.IsGroupingEnabled = true;

			var itemTemplate = new DataTemplate(typeof(PhonesListViewCell));
			phonesListView.ItemTemplate = itemTemplate;

			// GroupBy keeps the order in which each group type first appears in Phones, and items
			// within a group keep their original order. For example, phones typed [Services,
			// VoiceNotification, Services] produce a Services group of two items, then a
			// VoiceNotification group of one item.
			var groups = manager.ConnectedAlarmSystem.Phones.GroupBy(item => item.GroupType, (type, items) => new ListViewGroup<EPhoneGroupType, BasePhoneItem>(type, items)).ToList();
			// The groups are computed once, when the page is built. Later changes to Phones are
			// not regrouped into this collection.
			phonesListView.ItemsSource = new ObservableCollection<ListViewGroup<EPhoneGroupType, BasePhoneItem>>(groups);

			var mainLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 10,
				Children = 
				{
					topView,
					phonesListView
				}
			};

			m_layoutContainer = new LayoutContainer(mainLayout);

			// Device.OnPlatform takes its arguments as iOS, Android, WinPhone, so only iOS gets a
			// 20-unit top inset.
			Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
			Content = m_layoutContainer;
		}

        #region MyClassConverter

        /// <summary>
        /// Converts a phone group type to its header text
        /// </summary>
        private class PhoneGroupTypeToTextConverter : IValueConverter
        {
            #region Contructors

            public PhoneGroupTypeToTextConverter()
            {
            }

            #endregion

            #region IValueConverter

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The cast expects value to be a boxed EPhoneGroupType, as supplied by the group
                // Key.
                var eType = (EPhoneGroupType)value;

                var text = string.Empty;

                switch (eType)
                {
                    case EPhoneGroupType.VoiceNotification:
                        {
                            text = AppResources.VoiceNotifications;
                            break;
                        }
                    case EPhoneGroupType.SMSNotification:
                        {
                            text = AppResources.SMSNotifications;
                            break;
                        }
                    case EPhoneGroupType.Services:
                        {
                            text = AppResources.ServicePhones;
                            break;
                        }
                    case EPhoneGroupType.GSMChannelControl:
                        {
                            text = AppResources.GSMChannelControl;
                            break;
                        }
                    case EPhoneGroupType.AdminNumber:
                        {
                            text = AppResources.AdminNumber;
                            break;
                        }
                    case EPhoneGroupType.CheckBalanceNumber:
                        {
                            text = AppResources.CheckBalanceNumber;
                            break;
                        }
                    // Group types with no dedicated resource fall back to their enum member name.
                    default:
                        {
                            text = Enum.GetName(typeof(EPhoneGroupType), value);
                            break;
                        }
                }

                return text;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Header text is never converted back.
                throw new NotImplementedException();
            }

            #endregion
        }

        #endregion
    }
}
