namespace GalrozaOne.Core.Configuration.Stack
{
	/// <summary>
	/// The untyped key lets the stack index configurations without knowing the key type.
	/// </summary>
	public interface IConfigurationKey
	{
		/// <summary>
		/// Gets the configuration key.
		/// </summary>
		object ObjectConfigurationKey { get; }
	}

	/// <summary>
	/// This (read-only) configuration has a key (used for configuration stack indexing)
	/// </summary>
	/// <typeparam name="TKey">The type of the configuration key</typeparam>
	public interface IConfigurationKey<out TKey> : IConfigurationKey
	{
		/// <summary>
		/// Gets the configuration key.
		/// </summary>
		TKey TypedConfigurationKey { get; }
	}
}
