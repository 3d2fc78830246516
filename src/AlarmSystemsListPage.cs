/*
 * Shows the stored alarm systems as a two-column grid of square buttons under a header that holds
 * a demo button, and starts connections to them. The constructor builds the layout, then Subscribe
 * reloads the manager's data, hooks its collection and draws the grid for the first time. Every
 * collection change rebuilds all buttons through UpdateList and AddBtn. A tap on a filled button
 * checks its fields and goes through BeginConnect, which asks for location permission first. A
 * long press, or a tap on the add slot, opens the detail page modally, and that page's callback
 * redraws the grid and saves.
 */
using MagnuM.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Acr.UserDialogs;
using Plugin.Toasts;
using Xamarin.Forms.Maps;
using Splat;

namespace MagnuM
{
	public class AlarmSystemsListPage : ContentPage
	{
		// Нажата ли кнопка в данный момент. Чтобы исключить многократные нажатия
		bool isPressed = false;

		// Менеджер тревожных систем. Отвечает за бизнес-логику
		IAlarmSystemsManager manager;

		// Кнопки, размечающие grid
		private List<AlarmGridButtonView> m_buttons = new List<AlarmGridButtonView>();

		// grid, обеспечивающий вывод кнопок
		private RelativeLayout m_grid;

		// Количество строк
		private int Rows = 3;

		// Количество столбцов
		private const int Columns = 2;

		public AlarmSystemsListPage()
		{
			// Получить ресурс с цветами
			IVisualStyleService styleService = DependencyService.Get<IVisualStyleService>();

			// Задать цвета
			BackgroundColor = styleService.MainBackgroundColor;

			manager = DependencyService.Get<IAlarmSystemsManager>();

			// The first OnPlatform argument applies to iOS, so only iOS gets a 20-unit top inset;
			// Android and Windows Phone get 0.
			Padding = new Thickness(0, Device.OnPlatform(20f, 0f, 0f), 0, 0);

			// Добавить заголовок и демо-кнопку
			ExtendedLabel welcomeMain = new ExtendedLabel()
			{
				BackgroundColor = styleService.ToolbarBackgroundColor,
				TextColor = styleService.ToolbarTextColor,
				Text = "MagnuM",
				FontSize = 22,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var btnDemo = new Button()
			{
				BackgroundColor = styleService.ButtonsBackgroundColor,
				TextColor = styleService.ButtonsTextColor,
				FontFamily = styleService.FontFamily,
				FontSize = 17,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Start,
				BorderRadius = 0,
				BorderWidth = 0,
				Text = AppResources.DemoBtn
			};

			var demoWrap = new StackLayout()
			{
				Children =
				{
					btnDemo,
				},
				Padding = new Thickness(Device.OnPlatform(15, 0, 0), 0),
				HorizontalOptions = LayoutOptions.Start,
			};

			btnDemo.Clicked += async (sender, e) =>
			{
				IAppConfig config = DependencyService.Get<IAppConfig>();
				// The demo system is built for the configured default model and goes straight to
				// BeginConnect, skipping the IMEI and secret code checks that grid buttons apply.
				var system = AlarmSystemInfo.GetDemo(config.DefaultSystemModel);
				BeginConnect(system);
			};

			var header = new StackLayout
			{
				BackgroundColor = styleService.ButtonsBackgroundColor,
				Padding = new Thickness(0),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					demoWrap,
					welcomeMain
				}
			};

			// Задать основные настройки таблицы
			m_grid = new RelativeLayout()
			{
				BackgroundColor = styleService.ToolbarBackgroundColor,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Подписаться на обновления
			Subscribe();

			Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
			var view = new StackLayout()
			{
				Spacing = 0,
				Children =
				{
					header,
					new ScrollView()
					{
						Content = m_grid
					}
				}
			};

			Content = view;
		}

		/// <summary>
		/// Создать кнопки
		/// </summary>
		void AddBtn()
		{
			// Очистить модель и массив кнопок
			m_grid.Children.Clear();
			// Buttons are never reused: each refresh discards the old views and their handlers and
			// creates new ones.
			m_buttons.Clear();

			// One button per slot, e.g. 3 rows × 2 columns = 6 buttons, whether or not there are
			// that many systems.
			for (int ix = 0; ix < (Rows * Columns); ix++)
			{
				// Создать кнопку
				AlarmGridButtonView newBtn = new AlarmGridButtonView();

				// Задать событие для кнопки
				newBtn.LongPress += async (sender, e) =>
				{
					if (isPressed)
						return;

					isPressed = true;

					var btn = sender as AlarmGridButtonView;
					var handledEvent = e as HandledEventArgs;

					if (!btn.IsAddButton)
					{
						// Редактировать информацию о тревожной системе
						var vmAlarmSystem = new AlarmSystemDetailPage(btn.Info, () =>
						{
							UpdateList();
							// Runs after the detail page finishes: the grid is redrawn first, then
							// the save is waited on synchronously.
							manager.SaveDataAsync().Wait();
						});

						await Navigation.PushModalAsync(vmAlarmSystem);
					}
					else
					{
						// The add slot has no system to edit, so the long press is reported as not
						// handled.
						handledEvent.Handled = false;
					}

					isPressed = false;
				};

				// Задать событие для кнопки
				newBtn.Clicked += async (sender, e) =>
				{
					var btn = sender as AlarmGridButtonView;
					if (Navigation.ModalStack.Count > 1)
					{
						// Окно уже открыто
						return;
					}

					if (btn.IsAddButton)
					{
						// Добавить новую тревожную систему
						AlarmSystemInfo newAlarmSystem = new AlarmSystemInfo(string.Empty, AppConfig._DefaultSystemModel);
						var vmNewAlarmSystem = new AlarmSystemDetailPage(newAlarmSystem, () =>
						{
							UpdateList();
							manager.SaveDataAsync().Wait();
						});

						await Navigation.PushModalAsync(vmNewAlarmSystem);
						// The new system joins the collection only after the modal push completes;
						// the Add raises CollectionChanged, which rebuilds the grid.
						manager.AlarmSystems.Add(newAlarmSystem);

						return;
					}

					// Проверить, что IMEI заполнен
					if (string.IsNullOrEmpty(btn.Info.SystemId))
					{
						await DisplayAlert("Ошибка", "Поле \"IMEI\" должно быть заполнено", "OK");
						return;
					}

					// Проверить, что кодовое слово заполнено
					if (btn.Info.Model == EAlarmSystemModel.MM350 && string.IsNullOrEmpty(btn.Info.SecretCode))
					{
						await DisplayAlert("Ошибка", "Поле \"Секретный код\" должно быть заполнено", "OK");
						return;
					}

					BeginConnect(btn.Info);
				};

				// Index 5, for example, gives col 5 % 2 = 1 and row 5 / 2 = 2.
				int col = ix % Columns;
				int row = ix / Columns;

				// Добавить кнопку в общую модель
				m_grid.Children.Add(newBtn,
					Constraint.RelativeToParent((p) =>
					{
						return p.Width / Columns * col;
					}),
					Constraint.RelativeToParent((p) =>
					{
						// The y offset uses the parent's width, not its height, so rows are as
						// tall as columns are wide. With width 400, row 2 starts at 400.
						return p.Width / Columns * row;
					}),
					Constraint.RelativeToParent((p) =>
					{
						// Width and height are both a half-width minus 1, so the cells are square
						// with a 1-unit gap; with width 400 each is 199.
						return p.Width / Columns - 1;
					}),
					Constraint.RelativeToParent((p) =>
					{
						return p.Width / Columns - 1;
					}));

				// добавить кнопку в коллекцию кнопок
				m_buttons.Add(newBtn);
				newBtn.EnableLongPress = true;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override bool OnBackButtonPressed()
		{
			base.OnBackButtonPressed();
			// Returning true cancels the default back navigation; instead, a "ButtonHome" message
			// is sent with this page as the sender.
			MessagingCenter.Send(this as object, "ButtonHome");

			return true;
		}

		private async void Subscribe()
		{
			// The data is reloaded before the handler is attached. The direct call with null
			// arguments then draws the grid from the reloaded list.
			await manager.ReloadDataAsync();
			manager.AlarmSystems.CollectionChanged += OnCollectionChanged;
			OnCollectionChanged(null, null);
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateList();

			// Auto-connect is attempted at most once. The flag is static, so later instances of
			// this page never auto-connect.
			if (!_isFirstAppering)
			{
				return;
			}

			_isFirstAppering = false;

			if (manager.AppSettings.AutoConnect && manager.AlarmSystems.Count > 0)
			{
				BeginConnect(manager.AlarmSystems[0]);
			}
		}

		private void UpdateList()
		{
			// Under six systems the grid stays at 3 rows. Otherwise ceil((n + 1) / 2) rows leave
			// room for the add slot: 6 systems give 4 rows (8 slots), and 7 systems also give 8.
			Rows = manager.AlarmSystems.Count < 6
				? 3
				: Convert.ToInt32(Math.Ceiling((manager.AlarmSystems.Count + 1.0)/2.0));

			AddBtn();
			for (int i = 0; i < m_buttons.Count; i++)
			{
				var btn = m_buttons[i];
				btn.IsAddButton = false;
				btn.Info = i < manager.AlarmSystems.Count
					? manager.AlarmSystems[i]
					: null;
			}

			if (manager.AlarmSystems.Count < Rows*Columns)
			{
				// The slot just after the last system becomes the add button, e.g. index 5 when
				// there are five systems.
				var addBtn = m_buttons[manager.AlarmSystems.Count];
				addBtn.IsAddButton = true;
			}
		}

		private static bool _isFirstAppering = true;

		private async void BeginConnect(AlarmSystemInfo system)
		{
			var permissions = DependencyService.Get<Plugin.Permissions.Abstractions.IPermissions>();
			const Plugin.Permissions.Abstractions.Permission permission = Plugin.Permissions.Abstractions.Permission.Location;
			var status = await permissions.CheckPermissionStatusAsync(permission);
			if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
			{
				// If permission is refused, the method returns silently and nothing is sent to the
				// manager.
				var dictionary = await permissions.RequestPermissionsAsync(permission);
				if (dictionary[permission] != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
				{
					return;
				}
			}
			manager.BeginConnect(system);
		}

		private class AlarmGridButtonView : GridButtonView
		{
			private AlarmSystemInfo _Info = null;
			private bool _IsAddButton = false;

			public AlarmGridButtonView() : base(0.5) { }

			public AlarmSystemInfo Info
			{
				get { return _Info; }
				set
				{
					_Info = value;
					UpdateInfo(Info);
				}
			}

			public bool IsAddButton
			{
				get { return _IsAddButton; }
				set
				{
					if(_IsAddButton == value)
						return;

					if(!value && Info != null)
						this.IsEnabled = false;

					this.IsImageOnly = value;
					if(value)
					{
						// Clearing Info disables the button through UpdateInfo, so IsEnabled must
						// be set back to true afterwards for the add slot to respond.
						Info = null;
						IsEnabled = true;
					}
					else
					{
						// This redraws the system's caption and image and sets IsEnabled to
						// whether a system is present, replacing the value set above.
						UpdateInfo(Info);
					}

					_IsAddButton = value;
				}
			}

			private void UpdateInfo(AlarmSystemInfo info)
			{
				string caption = info == null ? string.Empty : info.Name;
				// MM350 shows "motoType_1" and MB250 shows "bikeType_1". Any other model, or no
				// system at all, keeps "Empty".
				string image = "Empty";
				if (info != null)
				{
					if (info.Model == EAlarmSystemModel.MM350)
						image = "motoType_1";
					else if (info.Model == EAlarmSystemModel.MB250)
						image = "bikeType_1";
				}

				UpdateInfo(image, caption);
				// Slots without a system stay disabled, so only filled slots and the add slot
				// react to input.
				IsEnabled = info != null;
			}
		}
	}
}
