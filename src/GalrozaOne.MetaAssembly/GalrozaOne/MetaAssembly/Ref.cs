using System;
using System.Diagnostics;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// A reference for a dynamically instanciated object.
    /// It can be by type or by an id.
    /// </summary>
    [DebuggerDisplay("Ref name={Name}, type={Type}")]
    public class Ref
    {
        /// <summary>
        /// Gets the type of the instance.
        /// </summary>
        /// <value>
        /// The type of the instance.
        /// </value>
        public Type Type { get; private set; }
        /// <summary>
        /// Gets by name.
        /// </summary>
        /// <value>
        /// By name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Reference instance by id.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static Ref By(string name)
        {
            // Only Name is set, so Type stays null for references made by name.
            return new Ref { Name = name };
        }

        /// <summary>
        /// Reference instance by type.
        /// </summary>
        /// <typeparam name="TDefaultImplementation">The type of the default implementation.</typeparam>
        /// <returns></returns>
        public static Ref To<TDefaultImplementation>()
        {
            // Only Type is set, and Name stays null.
            return new Ref { Type = typeof(TDefaultImplementation) };
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String"/> to <see cref="Ref"/>.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator Ref (string name)
        {
            // Because of this conversion, a string literal can be passed wherever a Ref is
            // expected.
            return By(name);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Type"/> to <see cref="Ref"/>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator Ref(Type type)
        {
            // The type is not checked, so a null Type gives a Ref with both members null.
            return new Ref { Type = type };
        }
    }
}
