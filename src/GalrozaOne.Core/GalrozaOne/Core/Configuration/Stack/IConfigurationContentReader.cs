/*
 * Extends a configuration reader with try-pattern access to a named file's raw bytes.
 */
namespace GalrozaOne.Core.Configuration.Stack
{
	public interface IConfigurationContentReader : IConfigurationReader
	{
		bool TryGetContent(string fileName, out byte[] value);
	}
}
