/*
 * Interop constants naming the native and managed SDK libraries and fixing cdecl for both native
 * API calls and callbacks.
 */
using System.Runtime.InteropServices;

namespace Caldafen.PCSDK
{
    static internal class BaseConstant
    {
        public const string NativeDllName = "BaseSDK";
        public const string ManagedDllName = "BaseSDK_NET";

        public const CallingConvention NativeAPICallingConvention = CallingConvention.Cdecl;
        public const CallingConvention NativeCallbackCallingConvention = CallingConvention.Cdecl;
    }
}
