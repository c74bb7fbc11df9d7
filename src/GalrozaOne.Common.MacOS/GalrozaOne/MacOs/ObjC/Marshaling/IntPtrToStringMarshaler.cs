using System;
using System.Runtime.InteropServices;

using GalrozaOne.MacOs.ObjC;

namespace GalrozaOne.MacOs.ObjC.Marshaling
{
    /// <summary>
    /// convert string from and to pointer
    /// </summary>
    /// <seealso cref="System.Runtime.InteropServices.ICustomMarshaler" />
	public class IntPtrToStringMarshaler : StringToIntPtrMarshaler
	{
        /// <summary>
        /// Gets the instance.
        /// </summary>
        public new static IntPtrToStringMarshaler Instance { get; } = new IntPtrToStringMarshaler();

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <param name="cookie">The cookie, ignored.</param>
		/// <returns></returns>
		public new static ICustomMarshaler GetInstance(string cookie)
        {
            // Hides the base GetInstance so the custom marshaling pattern obtains this singleton.
            // Its CleanUpNativeData leaves native buffers unfreed, while the base class releases
            // them with FreeHGlobal.
            return Instance;
        }

        /// <summary>
        /// Lets the marshaler free the native data created by a previous call to IIntPtrCustomMarshaler.MarshalManagedToNative.
        /// </summary>
        /// <param name="pNativeData">An IntPtr that points to the native data to destroy.</param>
        public override void CleanUpNativeData(nint pNativeData)
        {
			// don't deallocate the C string
        }
	}
}
