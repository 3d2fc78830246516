/*
 * A Bluetooth device with an identifier, a name, and the platform device as an untyped object.
 */
namespace MagnuM
{
	public interface IBluetoothDevice
	{
		string UDID { get; }
		string Name { get; }

		object NativeDevice { get; }
	}
}
