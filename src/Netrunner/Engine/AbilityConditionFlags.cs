using Netrunner.Ai;
using System;

namespace Netrunner.Engine
{
	/// <summary>
	/// Flags combine with bitwise OR, so each value must stay a distinct power of two and None must
	/// stay zero.
	/// </summary>
	[Flags]
	public enum AbilityConditionFlags
	{
		None = 0,
		EncounteredIceQualifier = 1 << 0, // True if this ability type can only be played when there is an encountered ice (e.g., paid abilities and subroutines).
		/// <summary>
		/// Adding a flag means taking the next unused bit, 1 &lt;&lt; 2.
		/// </summary>
		Interface = 1 << 1 // True if this ability can only played if an Interface is installed.
	}
}
