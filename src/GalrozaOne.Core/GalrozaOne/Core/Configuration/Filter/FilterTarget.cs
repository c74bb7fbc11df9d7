/*
 * Flags choosing whether a filter applies to files, directories, or both (value 3).
 */
using System;

namespace GalrozaOne.Core.Configuration.Filter
{
	[Flags]
	public enum FilterTarget
	{
		File = 1,
		Directory = 2,
	}
}
