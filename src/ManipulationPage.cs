/*
 * Hosts the app's sections as a swipeable carousel in a fixed order: map, main manipulation,
 * settings. Other code switches sections by sending a GoToAppSectionMessage through
 * MessagingCenter, and this page maps it to the matching child. Showing the map page calls its
 * ping method, leaving it clears IsPingStarted, and the hardware back button starts a disconnect.
 */
using System;

using Xamarin.Forms;
using Android.Graphics;
using MagnuM.Core;

namespace MagnuM
{
    /// <summary>
    /// Базовая страница приложения, содержащая все секции.
    /// </summary>
    public class ManipulationPage : CarouselPage
    {
        MapPage mapPage;

        public ManipulationPage(IAlarmSystem alarmSystem)
        {
            mapPage = new MapPage();
            Children.Add(mapPage);

            MainManipulationPage mainManipulationPage = new MainManipulationPage(alarmSystem);
            Children.Add(mainManipulationPage);

            SettingsPage settingsPage = new SettingsPage();
            Children.Add(settingsPage);

            //Для перехода на нужный раздел (например, на карту в случае отсутствия соединения с устройством)
            //передаю сообщение, не используя MagnuMApp на прямую (т.к. это создаст ссылку).
            MessagingCenter.Subscribe<object, GoToAppSectionMessage>(this, GoToAppSectionMessage.Name,
                (sender, mess) => { SetActiveSection(mess.Parameter); });
        }

		protected override bool OnBackButtonPressed ()
		{
			//Не закрываем приложение.
			var manager = DependencyService.Get<IAlarmSystemsManager>();
			manager.BeginDisconnect ();
			// Returning true marks the back press as handled, so the default back navigation does
			// not run; only BeginDisconnect is started.
			return true;
		}

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            if (CurrentPage == mapPage)
            {
                mapPage.ping();
            }
            else
            {
                mapPage.IsPingStarted = false;
            }
        }

        /// <summary>
        /// Makes the first child of the requested type current; any section other than
        /// MainManipulation or Map leaves the current page unchanged.
        /// </summary>
        private void SetActiveSection(AppSection section)
        {
            if (section == AppSection.MainManipulation)
            {
                foreach (ContentPage page in Children)
                {
                    if (page is MainManipulationPage)
                    {
                        CurrentPage = page;
                        break;
                    }
                }
            }
            else if (section == AppSection.Map)
            {
                foreach (ContentPage page in Children)
                {
                    if (page is MapPage)
                    {
                        CurrentPage = page;
                        break;
                    }
                }
            }
        }
    }
}
