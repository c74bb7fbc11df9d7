using GalrozaOne.Serialization;
using System;

namespace GalrozaOne.MacOs.Serialization
{
    /// <summary>
    /// Plist serialization mapper; adjusts those things that don't work in plists
    /// </summary>
    /// <seealso cref="GalrozaOne.Serialization.DataContractSerializationMapper" />
    public class PlistDataContractSerializationMapper : DataContractSerializationMapper
    {
        public PlistDataContractSerializationMapper(DataContractSerializationMapperOptions options = DataContractSerializationMapperOptions.Default)
            : base(options)
        {
        }

        /// <summary>
        /// Gets the storage type for specified type.
        /// Not serializable types raise an exception.
        /// </summary>
        /// <param name="sourceType">The source serializable type.</param>
        /// <returns>
        /// The storage type; <code>null</code> if type is not serializable.
        /// </returns>
        protected override Type GetSerializableType(Type sourceType)
        {
            // All integer types of 32 bits or fewer are widened to long, so property lists store
            // every integer as a 64-bit value.
            if (sourceType == typeof(int) || sourceType == typeof(uint) || sourceType == typeof(short) || sourceType == typeof(ushort))
                return typeof(long);
            // ulong also maps to long, so values above long.MaxValue cannot keep their value after
            // conversion.
            if (sourceType == typeof(long) || sourceType == typeof(ulong))
                return typeof(long);
            return base.GetSerializableType(sourceType);
        }
    }
}
