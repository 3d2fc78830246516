/*
 * Fetches an alarm system's last GPS position and last ping time from a navigation service and
 * writes them back onto the system, while also exposing a connection state that notifies listeners
 * when it changes. A refresh logs in with the system id and the base64 form of its secret code,
 * then requests tracker info keyed by the base64 form of the id. Each step runs only when the
 * previous one reports success, so a failure leaves the system's last point and update time
 * untouched.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace MagnuM
{
	public class BikeAlarmSystemBridge : IAlarmSystemBridge, INotifyPropertyChanged
	{

		private IAlarmSystem m_system;
		private IProtocol m_protocol;
		private INaviService m_navi;

		public BikeAlarmSystemBridge(IAlarmSystem system)
		{
			m_system = system;
		}


		public async Task UpdateNaviInfo()
		{
			await ConnectToNaviAsync();
		}


		async Task ConnectToNaviAsync()
		{
			string id = m_system.Info.SystemId;
			var bytes = Encoding.UTF8.GetBytes(id);
			var base64 = Convert.ToBase64String(bytes);
			string pass = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_system.Info.SecretCode));

			// logi in
			m_navi = DependencyService.Get<INaviService>(DependencyFetchTarget.NewInstance);
			NOpResult result = await m_navi.LoginOrRegistrationAsync(id, pass);
			if (result.State == ENOpResultState.Succes)
			{
				var res = await m_navi.GetTrackerInfoAsync(base64);
				if (res.State == ENOpResultState.Succes)
				{
					GpsPoint last = new GpsPoint();
					TrackerInfo info = res.Result;
					last.SetInfo(info.Dynamic);
					m_system.LastPoint = last;

					// LastUpdate is set only when the tracker reports a lastping entry; otherwise
					// its previous value stays.
					if (info.Dynamic.ContainsKey("lastping"))
					{
						double s = Double.Parse(info.Dynamic["lastping"]);
						m_system.LastUpdate = DateTimeExtensions.UnixToDateTime(s);
					}
				}
			}
		}


		public async Task ConnectAsync()
		{
			throw new NotImplementedException();
		}

		public async Task DisconnectAsync()
		{
			throw new NotImplementedException();
		}

		public async Task ExecuteCommandAsync(UInt64 command)
		{
			throw new NotImplementedException();
		}


		private EAlarmSystemConnectionState _ConnectionState;
		public EAlarmSystemConnectionState ConnectionState
		{
			get { return _ConnectionState; }
			private set
			{
				// The event fires only on a real change, so assigning the same state twice
				// notifies listeners once.
				if (_ConnectionState != value)
				{
					_ConnectionState = value;
					OnPropertyChanged(nameof(ConnectionState));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
