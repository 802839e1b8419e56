/*
 * Declares the P/Invoke surface of the native ViewSDK library and the managed side of its
 * callbacks. Each asynchronous entry point takes a 64-bit caller identifier plus a Cdecl function
 * pointer. From ViewInternalImpl that pointer is either null or one of the three static
 * *NativeDelegate fields. Their *NativeImpl methods convert the native result and find the
 * caller's wrapper in BaseCommon.ICallbackObject.callbackContainer by that identifier. They then
 * invoke the managed delegate and dispose the wrapper. CaldafenPCPopupDisallowedNative mirrors the
 * public struct so it can be marshalled by reference.
 */
using System.Runtime.InteropServices;

namespace Caldafen.PCSDK
{
    internal class ViewConstant
    {
        /// <summary>
        /// NativeDllName resolves every DllImport here; ManagedDllName is only the tag put on
        /// errors built in managed code.
        /// </summary>
        public const string NativeDllName           = "ViewSDK";
        public const string ManagedDllName          = "ViewSDK_NET";
        /// <summary>
        /// Both the API calls and the callbacks use Cdecl; this must match the native declarations
        /// or the stack can be unbalanced on return.
        /// </summary>
        public const CallingConvention NativeAPICallingConvention       = CallingConvention.Cdecl;
        public const CallingConvention NativeCallbackCallingConvention  = CallingConvention.Cdecl;
    }

    internal static class ViewNative
    {
        /// <summary>
        /// Imports without an EntryPoint bind to the export of the same name; the ones that take
        /// callbacks bind to exports with a Sharp suffix.
        /// </summary>
        [DllImport(ViewConstant.NativeDllName, CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern BaseNative.ResultNative View_Initialize();

        [DllImport(ViewConstant.NativeDllName, CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern BaseNative.ResultNative View_UnInitialize();

        /// <summary>
        /// The identifier is marshalled as an unsigned 8-byte value and the mode enum as an
        /// unsigned 4-byte value.
        /// </summary>
        [DllImport(ViewConstant.NativeDllName, EntryPoint = "View_AutoPopupSharp", CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern void View_AutoPopup([MarshalAs(UnmanagedType.U8)] ulong callerIdentifier, [MarshalAs(UnmanagedType.U4)] Base.WebViewMode mode, [MarshalAs(UnmanagedType.FunctionPtr)] OnPopupFinishedNative onFinished);
        
        /// <summary>
        /// CharSet.Unicode with LPWStr sends resourceKey as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport(ViewConstant.NativeDllName, EntryPoint = "View_ManualPopupSharp", CallingConvention = ViewConstant.NativeAPICallingConvention, CharSet = CharSet.Unicode)]
        public static extern void View_ManualPopup([MarshalAs(UnmanagedType.U8)] ulong callerIdentifier, [MarshalAs(UnmanagedType.LPWStr)] string resourceKey, [MarshalAs(UnmanagedType.U4)] Base.WebViewMode mode, [MarshalAs(UnmanagedType.FunctionPtr)] OnPopupFinishedNative onFinished);

        [DllImport(ViewConstant.NativeDllName, EntryPoint = "View_NewsPopupSharp", CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern void View_NewsPopup([MarshalAs(UnmanagedType.U8)] ulong callerIdentifier, [MarshalAs(UnmanagedType.U4)] Base.WebViewMode mode, [MarshalAs(UnmanagedType.FunctionPtr)] OnPopupFinishedNative onFinished);

        [DllImport(ViewConstant.NativeDllName, EntryPoint = "View_CouponPopupSharp", CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern void View_CouponPopup([MarshalAs(UnmanagedType.U8)] ulong callerIdentifier, [MarshalAs(UnmanagedType.U4)] Base.WebViewMode mode, [MarshalAs(UnmanagedType.FunctionPtr)] OnPopupFinishedNative onFinished);

        /// <summary>
        /// The struct goes by ref, so native code receives a pointer to the caller's local copy for
        /// the duration of the call.
        /// </summary>
        [DllImport(ViewConstant.NativeDllName, EntryPoint = "View_SetPopupDisallowedSharp", CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern void View_SetPopupDisallowed([MarshalAs(UnmanagedType.U8)] ulong callerIdentifier, ref CaldafenPCPopupDisallowedNative popupDisallowed, [MarshalAs(UnmanagedType.FunctionPtr)] OnSetPopupDisallowedFinishedNative onFinished);

        [DllImport(ViewConstant.NativeDllName, CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern BaseNative.ResultNative View_CloseAllPopups();

        [DllImport(ViewConstant.NativeDllName, EntryPoint = "View_FetchWebOpenKeySharp", CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern void View_FetchWebOpenKey([MarshalAs(UnmanagedType.U8)] ulong callerIdentifier,
            [MarshalAs(UnmanagedType.FunctionPtr)]
            OnFetchWebOpenKeyFinishedNative onFinished);

        /// <summary>
        /// version is a raw buffer pointer and size is its length as given by the caller;
        /// BaseUtil.NativePtrToManagedStr in ViewInternalImpl supplies both.
        /// </summary>
        [DllImport(ViewConstant.NativeDllName, CallingConvention = ViewConstant.NativeAPICallingConvention)]
        public static extern BaseNative.ResultNative View_GetVersion(System.IntPtr version, [MarshalAs(UnmanagedType.U4)] uint size);

        /// <summary>
        /// Thin subclasses fix the generic wrapper's delegate type; the Find&lt;T&gt; calls in the
        /// *NativeImpl methods rely on that type to return the matching wrapper.
        /// </summary>
        internal class OnPopupFinishedWrapper : BaseCommon.ICallbackWrapper<View.OnPopupFinished>
        {
            public OnPopupFinishedWrapper(View.OnPopupFinished cb) : base(cb)
            {
            }
        }

        internal class OnSetPopupDisallowedFinishedWrapper : BaseCommon.ICallbackWrapper<View.OnSetPopupDisallowedFinished>
        {
            public OnSetPopupDisallowedFinishedWrapper(View.OnSetPopupDisallowedFinished cb) : base(cb)
            {
            }
        }

        internal class OnFetchWebOpenKeyFinishedWrapper : BaseCommon.ICallbackWrapper<View.OnFetchWebOpenKeyFinished>
        {
            public OnFetchWebOpenKeyFinishedWrapper(View.OnFetchWebOpenKeyFinished cb) : base(cb)
            {
            }
        }


        /// <summary>
        /// The key in the third callback arrives as a raw pointer and is turned into a string
        /// before the managed callback runs.
        /// </summary>
        [UnmanagedFunctionPointer(ViewConstant.NativeCallbackCallingConvention)]
        internal delegate void OnPopupFinishedNative(BaseNative.CallbackResultNative result);

        [UnmanagedFunctionPointer(ViewConstant.NativeCallbackCallingConvention)]
        internal delegate void OnSetPopupDisallowedFinishedNative(BaseNative.CallbackResultNative result);

        [UnmanagedFunctionPointer(ViewConstant.NativeCallbackCallingConvention)]
        internal delegate void OnFetchWebOpenKeyFinishedNative(BaseNative.CallbackResultNative result,
            System.IntPtr key);

        /// <summary>
        /// Sequential layout with Pack=4 gives two 4-byte unsigned fields in declaration order, 8
        /// bytes in all, which must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=4)]
        public struct CaldafenPCPopupDisallowedNative : BaseCommon.IToCpp<CaldafenPCPopupDisallowedNative, View.CaldafenPCPopupDisallowed>
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint popupId;

            [MarshalAs(UnmanagedType.U4)]
            public uint days;

            /// <summary>
            /// As a struct method it writes into the instance it is called on and returns a copy,
            /// so callers must use the returned value, as ViewInternalImpl does.
            /// </summary>
            public CaldafenPCPopupDisallowedNative ToNativeStruct(View.CaldafenPCPopupDisallowed externStruct)
            {
                this.popupId = externStruct.popupId;
                this.days = externStruct.days;
                return this;
            }

            public override string ToString()
            {
                return $@"CaldafenPCPopupDisallowedNative[
popupId={popupId},
days={days}]";
            }
        }
        
        /// <summary>
        /// MonoPInvokeCallback marks this static method as a target that native code may call, as
        /// Mono ahead-of-time builds require.
        /// </summary>
        [BaseCommon.MonoPInvokeCallback(typeof(OnPopupFinishedNative))]
        internal static void OnPopupFinishedNativeImpl(BaseNative.CallbackResultNative callbackResultNative)
        {
            // callbackResult starts as default and is filled through TryCatchExecute, which
            // receives it by ref; its callerIdentifier then selects the wrapper.
            Base.CallbackResult callbackResult = default;

            BaseCommon.TryCatchExecute(() => callbackResult = callbackResultNative.ToExternStruct(),
                ref callbackResult);

            // The pattern test fails when no wrapper with that identifier and delegate type is
            // found, and the result is then dropped.
            if (BaseCommon.ICallbackObject.callbackContainer.Find<View.OnPopupFinished>(callbackResult.callerIdentifier) is BaseCommon.ICallbackWrapper<View.OnPopupFinished> callbackWrapper)
            {
                callbackWrapper.ManagedCallback?.Invoke(callbackResult);
                // Disposing right after the call means each wrapper serves a single completion.
                callbackWrapper.Dispose();
            }
        }

        /// <summary>
        /// The delegates handed to native code live in static fields, so they stay reachable until
        /// the native side calls them.
        /// </summary>
        internal static readonly OnPopupFinishedNative OnPopupFinishedNativeDelegate = OnPopupFinishedNativeImpl;

        [BaseCommon.MonoPInvokeCallback(typeof(OnSetPopupDisallowedFinishedNative))]
        internal static void OnSetPopupDisallowedFinishedNativeImpl(BaseNative.CallbackResultNative callbackResultNative)
        {
            Base.CallbackResult callbackResult = default;

            BaseCommon.TryCatchExecute(() => callbackResult = callbackResultNative.ToExternStruct(),
                ref callbackResult);

            // The lookup uses OnSetPopupDisallowedFinished, so a popup wrapper with the same
            // identifier would not match here.
            if (BaseCommon.ICallbackObject.callbackContainer.Find<View.OnSetPopupDisallowedFinished>(callbackResult.callerIdentifier) is BaseCommon.ICallbackWrapper<View.OnSetPopupDisallowedFinished> callbackWrapper)
            {
                callbackWrapper.ManagedCallback?.Invoke(callbackResult);
                callbackWrapper.Dispose();
            }
        }

        /// <summary>
        /// This is the function pointer that ViewInternalImpl.View_SetPopupDisallowed hands to
        /// native code.
        /// </summary>
        internal static readonly OnSetPopupDisallowedFinishedNative OnSetPopupDisallowedFinishedNativeDelegate = OnSetPopupDisallowedFinishedNativeImpl;

        [BaseCommon.MonoPInvokeCallback(typeof(OnFetchWebOpenKeyFinishedNative))]
        internal static void OnFetchWebOpenKeyFinishedNativeImpl(BaseNative.CallbackResultNative callbackResultNative,
            System.IntPtr key)
        {
            Base.CallbackResult callbackResult = default;

            BaseCommon.TryCatchExecute(() => callbackResult = callbackResultNative.ToExternStruct(),
                ref callbackResult);

            if (BaseCommon.ICallbackObject.callbackContainer.Find<View.OnFetchWebOpenKeyFinished>(callbackResult
                .callerIdentifier) is BaseCommon.ICallbackWrapper<View.OnFetchWebOpenKeyFinished> callbackWrapper)
            {

                // key is converted with BaseUtil.NativePtrToManagedStr only after a wrapper is
                // found, and the resulting string goes to the managed callback with the result.
                callbackWrapper.ManagedCallback?.Invoke(callbackResult, BaseUtil.NativePtrToManagedStr(key));
                callbackWrapper.Dispose();
            }
        }

        /// <summary>
        /// This is the function pointer that ViewInternalImpl.View_FetchWebOpenKey passes alongside
        /// the caller identifier.
        /// </summary>
        internal static readonly OnFetchWebOpenKeyFinishedNative OnFetchWebOpenKeyFinishedNativeDelegate = OnFetchWebOpenKeyFinishedNativeImpl;
    }
}
