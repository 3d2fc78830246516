/*
 * Bike state flags with one bit per member, so PowerOff combined with ModeTracker gives 1 + 8 = 9.
 */
using System;

namespace MagnuM
{
	[Flags]
	public enum EBikeState : ulong
	{
		None = 0,
		PowerOff = 1 << 0,
		ModeBeacon = 1 << 1,
		ModeProtection = 1 << 2,
		ModeTracker = 1 << 3
	}
}
