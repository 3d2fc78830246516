/*
 * Bluetooth service state. It is marked as flags, with Default as zero and Scaning as one.
 */
using System;

namespace MagnuM
{
	[Flags]
	public enum EBServiceState
	{
		Default,
		Scaning
	}
}
