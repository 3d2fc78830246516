/*
 * Holds three on/off user options (saving the password, muting sound and connecting automatically)
 * and raises PropertyChanged only when a value really changes, so bound UI can refresh. SetData
 * copies another instance's values through the setters.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;


namespace MagnuM
{
	public class AppSettings : INotifyPropertyChanged
	{
		bool _SavePassword;
		bool _DisableSound;
		bool _AutoConnect;
		public AppSettings ()
		{
		}

		/// <summary>
		/// The source must not be null; each option that differs fires its own notification.
		/// </summary>
		public void SetData(AppSettings data)
		{
			this.SavePassword = data.SavePassword;
			this.AutoConnect = data.AutoConnect;
			this.DisableSound = data.DisableSound;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills in the calling property's name, such as "AutoConnect".
		/// </summary>
		void OnPropertyChanged ([CallerMemberName] string propertyName = "")
		{
			// notify the UI
			var h = PropertyChanged;
			if (h != null)
			{
				h (this, new PropertyChangedEventArgs (propertyName));
			}

		}



		public bool SavePassword
		{
			set
			{
				// Skipping equal values keeps repeated assignments from firing events.
				if (_SavePassword == value)
				{
					return;
				}
				_SavePassword = value;
				OnPropertyChanged ();
			}
			get
			{ 
				return _SavePassword;
			}
		}

		public bool DisableSound
		{
			set
			{
				if (_DisableSound == value)
				{
					return;
				}
				_DisableSound = value;
				OnPropertyChanged ();
			}
			get
			{ 
				return _DisableSound;
			}
		}

		public bool AutoConnect
		{
			set
			{
				if (_AutoConnect == value)
				{
					return;
				}
				_AutoConnect= value;
				OnPropertyChanged ();

			}
			get
			{ 
				return _AutoConnect;
			}
		}

	}


}
