using GalrozaOne.MetaAssembly;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Security.Cryptography.Symmetric;
using NeinMath;

// ReSharper disable once CheckNamespace
namespace GalrozaOne;

/// <summary>
/// GalrozaOne factory
/// </summary>
public static class CommonCryptographyFactory
{
	/// <summary>
	/// Registers GalrozaOne Common Cryptography default implementations into the ImplementationRepository.
	/// </summary>
	/// <param name="abstractFactory">The abstract factory.</param>
	public static void Register(IAbstractFactory abstractFactory)
	{
		abstractFactory.RegisterDefaultImplementation<ICertificateProvider, FactoryCertificateProvider>();
	}
}
