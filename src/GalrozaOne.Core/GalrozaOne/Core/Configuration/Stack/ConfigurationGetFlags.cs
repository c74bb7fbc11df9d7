/*
 * Flags controlling a configuration stack read; None, TopDown and Default are all zero, so TopDown
 * applies whenever BottomUp is unset.
 */
using System;

namespace GalrozaOne.Core.Configuration.Stack
{
	[Flags]
	public enum ConfigurationGetFlags
	{
		None = 0,
		TopDown = 0,
		BottomUp = 1 << 0,
		NoWriter = 1 << 4,
		NoReadOnly = 1 << 5,
		Reference = 1 << 8,
		Initialize = 1 << 9,
		Default = None,
	}
}
