/*
 * Holds a Bluetooth device's identifier, display name and platform device object, all set only by
 * the constructor; ToString returns the name.
 */
namespace MagnuM
{
    public class BluetoothDevice : IBluetoothDevice
    {
        public BluetoothDevice(string udid, string name, object native)
        {
            UDID = udid;
            Name = name;
            NativeDevice = native;
        }

        public string UDID { get; private set; }

        public string Name { get; private set; }

        public object NativeDevice { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
