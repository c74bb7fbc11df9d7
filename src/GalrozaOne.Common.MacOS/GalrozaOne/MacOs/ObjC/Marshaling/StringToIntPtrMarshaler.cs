using System;
using System.Runtime.InteropServices;

using GalrozaOne.MacOs.ObjC;

namespace GalrozaOne.MacOs.ObjC.Marshaling
{
    /// <summary>
    /// convert string from and to pointer
    /// </summary>
    /// <seealso cref="System.Runtime.InteropServices.ICustomMarshaler" />
	public class StringToIntPtrMarshaler : ICustomMarshaler
	{

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static StringToIntPtrMarshaler Instance { get; } = new StringToIntPtrMarshaler();
        
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <param name="cookie">first parameter. ignored.</param>
        /// <returns></returns>
		public static ICustomMarshaler GetInstance(string cookie)
        {
            // The cookie argument is ignored; every use shares one stateless instance.
            return Instance;
        }

        /// <summary>
        /// Lets the marshaler clean up managed data created by a previous call to IIntPtrCustomMarshaler.MarshalNativeToManaged, that is no longer needed.
        /// </summary>
        /// <param name="ManagedObj">An object to clean up.</param>
        public void CleanUpManagedData(object ManagedObj)
        {
			// nothing does
		}

        /// <summary>
        /// Lets the marshaler free the native data created by a previous call to IIntPtrCustomMarshaler.MarshalManagedToNative.
        /// </summary>
        /// <param name="pNativeData">An IntPtr that points to the native data to destroy.</param>
        public virtual void CleanUpNativeData(nint pNativeData)
        {
			// Matches the AllocHGlobal in MarshalManagedToNative. Buffers from any other allocator
			// must not reach this method.
			Marshal.FreeHGlobal(pNativeData);
        }

        /// <summary>
        /// Returns the size of the native data to be marshaled.
        /// </summary>
        /// <returns>
        /// The size in bytes of the native data.
        /// </returns>
        public int GetNativeDataSize() =>
	        Marshal.SizeOf(typeof(nint));

        /// <summary>
        /// Converts the data from its managed representation to its unmanaged representation.
        /// </summary>
        /// <param name="ManagedObj">The object to be converted.</param>
        /// <returns>
        /// An IntPtr that represents the native view of the managed object.
        /// </returns>
        public nint MarshalManagedToNative(object ManagedObj)
        {
            // A null argument also fails this cast and throws.
            var converted = ManagedObj as string;
            if (converted == null)
                throw new ArgumentException("Can only marshal type of System.String", nameof(ManagedObj));

			byte[] inarr = System.Text.Encoding.UTF8.GetBytes(converted);
			// The UTF-8 length plus one byte for the terminator. "hé" encodes to 3 bytes, so 4 are
			// allocated.
			int outsize = Marshal.SizeOf<byte>() * inarr.Length + Marshal.SizeOf<byte>();
			nint outptr = Marshal.AllocHGlobal(outsize);
			Marshal.Copy(inarr, 0, outptr, inarr.Length);
			// The last byte is zero so native code can find the end of the string.
			Marshal.WriteByte(
				outptr,
				outsize - 1,
				0
			); // add null terminator
			return outptr;
        }

        /// <summary>
        /// Converts the data from its native representation to its managed representation.
        /// </summary>
        /// <param name="pNativeData">An IntPtr that points to the native representation of the data to wrap.</param>
        /// <returns>
        /// A managed object that wraps the data that the pNativeData parameter points to.
        /// </returns>
        public object? MarshalNativeToManaged(nint pNativeData)
        {
            // A zero pointer becomes a null string, not an empty one.
            if (pNativeData == IntPtr.Zero)
                return null;
			// Counts the bytes before the first zero byte. Any bytes after an embedded zero are
			// not read.
			int len = GetNativeDataSize(pNativeData);

			byte[] inarr = new byte[len];
			Marshal.Copy(pNativeData, inarr, 0, len);
			return System.Text.Encoding.UTF8.GetString(inarr);
		}

		/// <summary>
		/// Walks bytes from ptr until a zero byte. The memory must contain one, or the read runs
		/// past the buffer.
		/// </summary>
		static int GetNativeDataSize(nint ptr)
		{
			int len = 0;
			while (Marshal.ReadByte(ptr, len) > 0)
			{
				len++;
			}

			return len;
		}
    }
}
