/*
 * Bridges managed code and the native SDK: builds Result and CallbackResult values tagged as
 * managed or unmanaged exceptions, and copies struct arrays and strings between unmanaged memory
 * and managed objects. Blocks returned by ManagedArrToNativePtr and ManagedStrToNativePtr come
 * from the HGlobal heap and are released through FreeNativePtrFromManagedData, which ignores zero
 * pointers. Element addresses are computed as integers whose width follows Is64BitPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Caldafen.PCSDK
{
    static internal class BaseUtil
    {
        /// <summary>
        /// The caller's code goes in the second slot, while the third is fixed to the
        /// MANAGED_EXCEPTION result code.
        /// </summary>
        public static Base.Result CreateManagedException(string dllName, uint code, string message)
        {
            return new Base.Result(dllName, code, Convert.ToUInt32(Base.BaseSDKResultCode.MANAGED_EXCEPTION), message);
        }

        public static Base.CallbackResult CreateManagedCallbackResult(string dllName, uint code, string message)
        {
            return new Base.CallbackResult(CreateManagedException(dllName, code, message), message, 0, 0);
        }

        public static Base.Result CreateUnmanagedException(string dllName, uint code)
        {
            return new Base.Result(dllName, code, Convert.ToUInt32(Base.BaseSDKResultCode.UNMANAGED_EXCEPTION), "");
        }

        public static Base.CallbackResult CreateUnmanagedCallbackException(string dllName, uint code)
        {
            return new Base.CallbackResult(CreateUnmanagedException(dllName, code), "", 0, 0);
        }

        /// <summary>
        /// Reads size consecutive structs starting at nativePtr; a zero size or null pointer yields
        /// an empty array rather than an error.
        /// </summary>
        public static TNativeStruct[] NativePtrToManagedArr<TNativeStruct>(IntPtr nativePtr, uint size)
        {
            if (size == 0 || nativePtr == IntPtr.Zero)
            {
                return Array.Empty<TNativeStruct>();
            }

            try
            {
                var ret = new TNativeStruct[size];
                int structSize = Marshal.SizeOf(typeof(TNativeStruct));
                long addr = Is64BitPtr() ? nativePtr.ToInt64() : nativePtr.ToInt32();

                for (int i = 0; i < (int)size; i++)
                {
                    // Elements sit back to back at the marshalled size, so with a 12-byte struct
                    // element 2 is read from addr + 24.
                    IntPtr ptr = new IntPtr(addr + structSize * i);
                    ret[i] = (TNativeStruct)Marshal.PtrToStructure(ptr, typeof(TNativeStruct));
                }

                return ret;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static string NativePtrToManagedStr(IntPtr nativePtr, bool isUni = true)
        {
            try
            {
                // A null pointer maps to an empty string instead of null.
                if (nativePtr == IntPtr.Zero)
                {
                    return string.Empty;
                }

                return isUni ? Marshal.PtrToStringUni(nativePtr) : Marshal.PtrToStringAnsi(nativePtr);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// size is a character count handed to the wrapper, which fills the temporary buffer; the
        /// string is read up to its terminator and the buffer freed before the wrapper's result is
        /// returned.
        /// </summary>
        public static R NativePtrToManagedStr<R>(ref string managedStr, Func<IntPtr, uint, R> nativeAPIWrapper, uint size, bool isUni = true)
        {
            // Unicode characters take two bytes, so size 10 allocates 20 bytes, while ANSI
            // allocates size bytes.
            IntPtr bufferPtr = Marshal.AllocHGlobal((int)(isUni ? size * 2 : size));
            R ret = nativeAPIWrapper(bufferPtr, size);
            managedStr = isUni
                ? Marshal.PtrToStringUni(bufferPtr)
                : Marshal.PtrToStringAnsi(bufferPtr);
            Marshal.FreeHGlobal(bufferPtr);

            return ret;
        }

        public static IntPtr ManagedArrToNativePtr<TNativeStruct>(TNativeStruct[] arr)
        {
            if (arr == null)
            {
                return IntPtr.Zero;
            }

            int structSize = Marshal.SizeOf(typeof(TNativeStruct));
            // The block holds every element contiguously; StructureToPtr gets false because the
            // fresh memory holds no earlier structures to release.
            IntPtr dest = Marshal.AllocHGlobal((int)(structSize * arr.Length));

            long addr = Is64BitPtr() ? dest.ToInt64() : dest.ToInt32();
            for (int i = 0; i < arr.Length; ++i)
            {
                IntPtr ptr = new IntPtr(addr + i * structSize);
                Marshal.StructureToPtr(arr[i], ptr, false);
            }

            return dest;
        }

        public static IntPtr ManagedStrToNativePtr(string str, bool isUni = true)
        {
            return isUni
                ? Marshal.StringToHGlobalUni(str)
                : Marshal.StringToHGlobalAnsi(str);
        }

        public static void FreeNativePtrFromManagedData(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return;
            }

            Marshal.FreeHGlobal(ptr);
        }

        public static bool Is32BitPtr()
        {
            return IntPtr.Size == 4;
        }

        public static bool Is64BitPtr()
        {
            return IntPtr.Size == 8;
        }
    }
}
