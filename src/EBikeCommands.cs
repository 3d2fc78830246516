/*
 * Bike commands stored as ulong values, numbered in order from None at zero.
 */
namespace MagnuM
{
	public enum EBikeCommands : ulong
	{
		None,
		SetModeBeacon,
		SetModeProtection,
		SetModeTracker,
		PowerOff,
		GoToMap,
		LogOut
	}
}
