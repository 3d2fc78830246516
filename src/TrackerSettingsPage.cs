/*
 * Builds a modal page that lists the connected alarm system's phones, grouped by group type,
 * beneath a toolbar. The toolbar button closes the modal and then asks the alarm systems manager
 * to save the phones. Both services come from DependencyService, and the groups are built once,
 * when the page is constructed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using MagnuM.Core;

namespace MagnuM
{
	public class TrackerSettingsPage : ContentPage
	{
		private readonly LayoutContainer m_layoutContainer;

		public TrackerSettingsPage()
		{
			var visual = DependencyService.Get<IVisualStyleService>();
			var manager = DependencyService.Get<IAlarmSystemsManager>();

			BackgroundColor = visual.MainBackgroundColor;

			// Set before the first await, so a second tap during the pop returns early and the
			// page pops and saves only once.
			var canceled = false;

			Action cancel = async () =>
			                {
								if (canceled)
								{
									return;
								}

								canceled = true;

								await Navigation.PopModalAsync();
								// The save command starts only after the pop has completed.
								await manager.ExecuteCommandAsync(EMotoCommands.SavePhones);
			                };

			var toolbar = new ToolbarView()
			             {
				             ButtonText = AppResources.ReadyBtn,
				             ButtonAction = cancel
			             };

			var phonesListView = new ExtendedListView()
			                     {
				                     IsSelectable = false,
									 SeparatorVisibility = SeparatorVisibility.None
			                     };

			var headerTemplate = new DataTemplate(typeof(ListGroupHeaderCell));

			// Each group header shows the value of a property named Key on its group.
			headerTemplate.SetBinding(ListGroupHeaderCell.TextProperty, "Key");

			phonesListView.GroupHeaderTemplate = headerTemplate;

			phonesListView.IsGroupingEnabled = true;

			var itemTemplate = new DataTemplate(typeof (PhonesListViewCell));

			phonesListView.ItemTemplate = itemTemplate;

			// GroupBy orders groups by the first appearance of each group type, and keeps the
			// phones' original order inside each group.
			var groups = manager.ConnectedAlarmSystem.Phones
			                    .GroupBy(item => item.GroupType, 
			                             (type, items) => new ListViewGroup<EPhoneGroupType, BasePhoneItem>(type, items))
			                    .ToList();

			phonesListView.ItemsSource = new ObservableCollection<ListViewGroup<EPhoneGroupType, BasePhoneItem>>(groups);

			var rootLayout = new StackLayout()
			                 {
				                 VerticalOptions = LayoutOptions.FillAndExpand,
				                 HorizontalOptions = LayoutOptions.FillAndExpand,
								 Spacing = 10
							 };

			rootLayout.Children.Add(toolbar);
			rootLayout.Children.Add(phonesListView);

			m_layoutContainer = new LayoutContainer(rootLayout);

			// Top padding is 20 on iOS and 0 on Android and Windows Phone.
			Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);

			Content = m_layoutContainer;
		}
	}
}
