/*
 * Holds a phone number with a fixed group and priority, and raises PropertyChanged whenever the
 * number is set to a different value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MagnuM
{
    public class BasePhoneItem : INotifyPropertyChanged
    {
        private string _Phone;
        public BasePhoneItem(EPhoneGroupType groupType, int priority)
        {
            GroupType = groupType;
            Priority = priority;
        }

        public string Phone
        {
            get => _Phone;
            set
            {
                // Assigning the value already held returns early, so listeners get no notification
                // for it.
                if (_Phone == value) return;

                _Phone = value;
                OnPropertyChanged();
            }
        }

        public EPhoneGroupType GroupType { get; private set; }
        public int Priority { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name, so the Phone setter reports "Phone".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
