using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// A mapper for DataContractSerializers
    /// Based on "data member" attributes
    /// </summary>
    /// <seealso cref="SerializationMapper" />
    public class DataContractSerializationMapper : SerializationMapper
    {
        /// <summary>
        /// The options
        /// </summary>
        private readonly DataContractSerializationMapperOptions _options;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContractSerializationMapper" /> class.
        /// </summary>
        /// <param name="options">The options.</param>
        public DataContractSerializationMapper(DataContractSerializationMapperOptions options = DataContractSerializationMapperOptions.Default)
            : base(allowMixJsonXmlCase: options.HasAny(DataContractSerializationMapperOptions.AllowMixJsonXmlCase),
                  dictionaryDynamicValues: options.HasAny(DataContractSerializationMapperOptions.DictionaryDynamicValues),
                  bytesAsBase64String: options.HasAny(DataContractSerializationMapperOptions.BytesAsBase64String),
                  allowLiteralParameters: options.HasAny(DataContractSerializationMapperOptions.AllowLiteralParameters),
                  mergeValues: !options.HasAny(DataContractSerializationMapperOptions.LeaveExistingMembers))
        {
            _options = options;
        }

        /// <summary>
        /// Gets a value indicating whether [extract default values].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [extract default values]; otherwise, <c>false</c>.
        /// </value>
        protected override bool ExtractDefaultValues { get { return _options.HasAny(DataContractSerializationMapperOptions.AlwaysExtractDefaultValues); } }

        /// <summary>
        /// Gets a value indicating whether embed type when needed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if embed type when needed; otherwise, <c>false</c>.
        /// </value>
        protected override bool EmbedTypeWhenNeeded { get { return _options.HasAny(DataContractSerializationMapperOptions.EmbedTypesInMetadataWhenNeeded); } }

        /// <summary>
        /// Gets the data member mapping.
        /// </summary>
        /// <param name="memberInfo">The member information.</param>
        /// <returns></returns>
        protected override SerializationMapping GetDataMemberMapping(MemberInfo memberInfo)
        {
            // When the declaring type is a data contract, only members carrying a data member
            // attribute are mapped, and the options below do not apply to it.
            if (memberInfo.DeclaringType.GetCustomAttribute<DataContractAttribute>() != null)
            {
                var dataMemberAttribute = memberInfo.GetDataMemberAttribute();
                if (dataMemberAttribute == null)
                    return null;
                return new SerializationMapping(memberInfo, dataMemberAttribute.Name, dataMemberAttribute.EmitDefaultValue, dataMemberAttribute.Order);
            }

            // Outside data contracts, this attribute wins over the options. Its serialize-if-null
            // flag is inverted into the emit-default argument.
            var serializeAttribute = memberInfo.GetCustomAttribute<SerializeAttribute>();
            if (serializeAttribute != null)
                return new SerializationMapping(memberInfo, serializeAttribute.Name, !serializeAttribute.SerializeIfNull);

            // Without this option, unattributed members of a type that is not a data contract are
            // never mapped.
            if (!_options.HasAny(DataContractSerializationMapperOptions.AllowNoDataContractObjects))
                return null;

            if (_options.HasAny(DataContractSerializationMapperOptions.MapProperties))
            {
                var propertyInfo = memberInfo as PropertyInfo;
                // Indexers are excluded because they cannot be read without arguments.
                if (propertyInfo != null && propertyInfo.GetIndexParameters().Length == 0)
                    return new SerializationMapping(memberInfo);
            }

            // Properties and fields are tested separately, so enabling both options maps both
            // kinds of member.
            if (_options.HasAny(DataContractSerializationMapperOptions.MapFields)
                && memberInfo is FieldInfo)
                return new SerializationMapping(memberInfo);

            return null;
        }
    }
}
