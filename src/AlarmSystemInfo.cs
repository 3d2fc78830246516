using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MagnuM
{
    /// <summary>
    /// One saved alarm system as the user entered it; it is stored with the list of systems.
    /// </summary>
    public class AlarmSystemInfo : INotifyPropertyChanged
    {
        private string _Name;
        private string _SystemId;
        private string _SecretCode;
        private string _PersonalCode;

        public AlarmSystemInfo(string systemId, EAlarmSystemModel model)
        {
            _SystemId = systemId;
            Model = model;
        }

        /// <summary>
        /// The demo system of a model: it needs no IMEI and connects to no server.
        /// </summary>
        public static AlarmSystemInfo GetDemo(EAlarmSystemModel model)
        {
            return new AlarmSystemInfo(string.Empty, model) { Name = "Demo", IsDemo = true };
        }

        public string Name
        {
            get { return _Name; }
            set { if (_Name == value) return; _Name = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The IMEI of the system.
        /// </summary>
        public string SystemId
        {
            get { return _SystemId; }
            set { if (_SystemId == value) return; _SystemId = value; OnPropertyChanged(); }
        }

        public string SecretCode
        {
            get { return _SecretCode; }
            set { if (_SecretCode == value) return; _SecretCode = value; OnPropertyChanged(); }
        }

        public string PersonalCode
        {
            get { return _PersonalCode; }
            set { if (_PersonalCode == value) return; _PersonalCode = value; OnPropertyChanged(); }
        }

        public EAlarmSystemModel Model { get; private set; }

        public bool IsDemo { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
