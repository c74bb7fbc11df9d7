using System;
using System.Linq;
using System.Reflection;
using GalrozaOne.Cache;
using GalrozaOne.Information.CodeName;
using JetBrains.Annotations;

namespace GalrozaOne.Information
{
    /// <summary>
    /// Describes a product
    /// </summary>
    public class ProductInformation
    {
        private readonly string _internalName;
        private readonly string _productName;
        private readonly Version _version;
        private readonly string _configuration;
        private readonly string _branchName;
        private readonly ProductBranchType _branchType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductInformation"/> class.
        /// </summary>
        /// <param name="internalName">The internal name.</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="version">The version.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="branchType">Type of the branch.</param>
        /// <param name="branchName">Name of the branch.</param>
        public ProductInformation(string internalName, string productName, Version version,
            string configuration, ProductBranchType branchType, string branchName)
        {
            _internalName = internalName;
            _productName = productName;
            _version = version;
            _configuration = configuration;
            _branchType = branchType;
            _branchName = branchName;
        }

        /// <summary>
        /// Gets the name of the internal.
        /// </summary>
        /// <value>
        /// The name of the internal.
        /// </value>
        public string InternalName => _internalName;

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <value>
        /// The name of the product.
        /// </value>
        public string ProductName => _productName;

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public Version Version => _version;

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public string Configuration => _configuration;

        /// <summary>
        /// Gets the name of the branch.
        /// </summary>
        /// <value>
        /// The name of the branch.
        /// </value>
        public string BranchName => _branchName;

        /// <summary>
        /// Gets the type of the branch.
        /// </summary>
        /// <value>
        /// The type of the branch.
        /// </value>
        public ProductBranchType BranchType => _branchType;

        /// <summary>
        /// Gets the product information.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns></returns>
        public static ProductInformation Get(Assembly assembly = null)
        {
            // A null assembly means the main assembly, so callers with no argument describe the
            // running product.
            assembly = assembly ?? CodeNameAttribute.MainAssembly;
            // The product attribute supplies the internal name, and "Galroza One" is used when the
            // assembly carries none.
            var internalName = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "Galroza One";
            // The title attribute supplies the display name, and the internal name is used when
            // there is no title.
            var productName = (assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title) ?? internalName;
            var version = assembly.GetName().Version;
            // An assembly with no configuration attribute yields an empty string rather than null.
            var configuration = AssemblyConfiguration(assembly);
            var (branch, branchName) = BranchFromAssemblyInformation();
            return new ProductInformation(internalName, productName, version, configuration, branch, branchName);
        }

        private static string AssemblyConfiguration(Assembly a)
        {
            // SingleOrDefault throws if more than one configuration attribute is declared directly
            // on the assembly; inherited attributes are not searched.
            var attribute = a.GetCustomAttributes(typeof (AssemblyConfigurationAttribute), false).Cast<AssemblyConfigurationAttribute>().SingleOrDefault();
            if (attribute == null)
                return string.Empty;
            return attribute.Configuration;
        }

        private static (ProductBranchType kind, string name) BranchFromAssemblyInformation()
        {
            var informationalVersion = "(no branch)";
            if (informationalVersion == "(no branch)")
                return (ProductBranchType.Release, null);
            if (informationalVersion == "master")
                return (ProductBranchType.Trunk, informationalVersion);
            return (ProductBranchType.Branch, informationalVersion);
        }

        /// <summary>
        /// Gets the main assembly.
        /// </summary>
        /// <value>
        /// The main assembly.
        /// </value>
        public static Assembly MainAssembly => CodeNameAttribute.MainAssembly;
    }

    /// <summary>
    /// Product Information Provider, used for mocking.
    /// </summary>
    [UsedImplicitly]
    public class ProductInformationProvider : IProductInformationProvider
    {
        /// <summary>
        /// Entries are keyed by assembly full name, so each distinct assembly identity is read from
        /// metadata once and then reused.
        /// </summary>
        readonly ICache<string, ProductInformation> _productInformationCache = CacheFactory.CreateLockedMemoryCache<string, ProductInformation>();

        /// <summary>
        /// Gets the product information.
        /// </summary>
        /// <returns></returns>
        public ProductInformation ProductInformation =>
            GetProductInformation(null);

        /// <summary>
        /// Gets the product information.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns></returns>
        public ProductInformation GetProductInformation(Assembly assembly)
        {
            // A null assembly falls back to the main assembly before the key is built, so
            // no-argument calls and calls passing the main assembly share one cache entry.
            assembly = assembly ?? ProductInformation.MainAssembly;
            // The factory runs only on a cache miss; later calls return the same
            // ProductInformation instance for that full name.
            return _productInformationCache.Get(assembly.FullName, _ => GetAssemblyProductInformation(assembly));
        }

        private static ProductInformation GetAssemblyProductInformation(Assembly a) =>
            ProductInformation.Get(a);
    }
}
