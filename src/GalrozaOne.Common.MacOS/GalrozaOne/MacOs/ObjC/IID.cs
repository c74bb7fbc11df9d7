using System.Reflection.Emit;
using GalrozaOne.MacOs.ObjC.Reflection;

namespace GalrozaOne.MacOs.ObjC
{
    /// <summary>
    /// ID wrapper
    /// </summary>
    public interface IID
    {
        /// <summary>
        /// Gets the underlying id.
        /// </summary>
        id ID { get; }
    }
}
