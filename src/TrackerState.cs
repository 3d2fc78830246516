/*
 * Tracker connection states, including connection error and invalid data.
 */
namespace MagnuM
{
	public enum TrackerState
	{
		NotConnected,
		Connecting,
		Connected,
		ConnectionError,
		InvalidData
	}
}
