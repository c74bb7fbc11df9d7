namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// This tells listeners whether a stack change came from outside or from a new value.
    /// </summary>
    public enum ConfigurationStackChangeOrigin
	{
		/// <summary>
		/// Called on external change
		/// </summary>
		ExternalChange,
		/// <summary>
		/// Called on value change (e.g. new from writer)
		/// </summary>
		ValueChanged,
	}
}
