/*
 * Declares the managed side of a native SDK boundary: P/Invoke entry points, the callback
 * delegates that native code calls back into, and the blittable structs that cross the boundary in
 * both directions. Asynchronous calls pass a callerIdentifier together with a static delegate.
 * When native code calls that delegate, the handler converts the native result into managed
 * structs, reads callerIdentifier from the converted result, and uses it to find the registered
 * wrapper in ICallbackObject.callbackContainer before invoking its ManagedCallback. Outbound
 * structs allocate native strings in ToNativeStruct, and the caller must Dispose them after the
 * call. Inbound structs copy native strings into managed ones in ToExternStruct.
 */
using System;
using System.Runtime.InteropServices;

namespace Caldafen.PCSDK
{
    using static BaseCommon;

    /// <summary>
    /// Holds only declarations and conversions. Each region pairs a native export with its callback
    /// delegate, static handler, delegate field and wrapper type, and the wrapper type is what
    /// callbackContainer.Find is keyed on.
    /// </summary>
    static class BaseNative
    {
        #region RestartAppIfNecessary
        /// <summary>
        /// The signature must match the native callback typedef. The bool is marshaled as one byte
        /// (I1) rather than the default four-byte Win32 BOOL, so a native one-byte bool is read
        /// correctly.
        /// </summary>
        [UnmanagedFunctionPointer(BaseConstant.NativeCallbackCallingConvention, CharSet = CharSet.Unicode)]
        internal delegate void OnRestartAppIfNecessaryAsyncFinishedNative([MarshalAs(UnmanagedType.Struct)] CallbackResultNative callbackResultNative, [MarshalAs(UnmanagedType.I1)] bool restartAppIfNecessary);

        /// <summary>
        /// Marks this static method as a reverse P/Invoke target. Ahead-of-time compiled runtimes
        /// need this and can only call static methods from native code, which is why the handler
        /// finds its instance state through the container instead of capturing it.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnRestartAppIfNecessaryAsyncFinishedNative))]
        internal static void OnRestartAppIfNecessaryAsyncFinishedNativeImpl(CallbackResultNative callbackResultNative, bool restartAppIfNecessary)
        {
            // Starts from a default value so a usable struct exists even if the conversion below
            // fails partway.
            Base.CallbackResult callbackResult = new Base.CallbackResult();
            // callbackResult is passed by reference, so TryCatchExecute can write to it as well as
            // the lambda. Whatever value it holds afterwards, including its callerIdentifier, is
            // what the lookup below uses.
            TryCatchExecute(() =>
            {
                callbackResult = callbackResultNative.ToExternStruct();
            }
            , ref callbackResult);

            // The callerIdentifier read back from the native result is the only link to the
            // managed callback. If no wrapper of this delegate type is registered under it, Find
            // yields null and the notification is dropped silently.
            var wrapper = ICallbackObject.callbackContainer.Find<Base.OnRestartAppIfNecessaryAsyncFinished>(callbackResult.callerIdentifier);
            if (wrapper != null)
            {
                // The callback runs before Dispose, so the wrapper is still intact while user code
                // executes. An exception thrown by the callback skips the Dispose below, because
                // neither line is inside TryCatchExecute.
                wrapper.ManagedCallback?.Invoke(callbackResult, restartAppIfNecessary);
                wrapper.Dispose();
            }
        }

        /// <summary>
        /// The delegate handed to native code. The static field keeps it reachable until the native
        /// side calls it; a method group passed at the call would make a new delegate that nothing
        /// holds once the call returns.
        /// </summary>
        internal static readonly OnRestartAppIfNecessaryAsyncFinishedNative OnRestartAppIfNecessaryAsyncFinishedNativeDelegate = OnRestartAppIfNecessaryAsyncFinishedNativeImpl;

        /// <summary>
        /// A typed subclass that forwards the user's delegate to the ICallbackWrapper base. Its
        /// generic argument is the type the handler passes to Find.
        /// </summary>
        internal class OnRestartAppIfNecessaryAsyncFinishedWrapper : ICallbackWrapper<Base.OnRestartAppIfNecessaryAsyncFinished>
        {
            public OnRestartAppIfNecessaryAsyncFinishedWrapper(Base.OnRestartAppIfNecessaryAsyncFinished cb)
                : base(cb)
            {
            }
        }

        /// <summary>
        /// The C# name differs from the exported symbol, so EntryPoint binds it to the ...Sharp
        /// export. initParam is passed by reference, so its native string pointers must stay
        /// allocated until this call returns. The handler finds the wrapper by the callerIdentifier
        /// in the returned result, so this value must be the key the wrapper was stored under.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, EntryPoint = "Base_RestartAppIfNecessaryAsyncSharp", CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern void Base_RestartAppIfNecessaryAsync(
            [MarshalAs(UnmanagedType.U8)]ulong callerIdentifier,
            [MarshalAs(UnmanagedType.Struct)]ref CaldafenPCInitializeParamNative initParam,
            [MarshalAs(UnmanagedType.U4)]uint waitTimeMillisec,
            [MarshalAs(UnmanagedType.FunctionPtr)] OnRestartAppIfNecessaryAsyncFinishedNative onFinished);

        /// <summary>
        /// Synchronous form of the restart check. It takes no callback and returns the native
        /// one-byte bool directly.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Base_RestartAppIfNecessary(
            [MarshalAs(UnmanagedType.Struct)]ref CaldafenPCInitializeParamNative initParam);
        #endregion

        #region Initialize
        /// <summary>
        /// The callback carries only the common result, so the handler has nothing else to convert.
        /// </summary>
        [UnmanagedFunctionPointer(BaseConstant.NativeCallbackCallingConvention, CharSet = CharSet.Unicode)]
        internal delegate void OnInitializeFinishedNative([MarshalAs(UnmanagedType.Struct)] CallbackResultNative callbackResultNative);

        [MonoPInvokeCallback(typeof(OnInitializeFinishedNative))]
        internal static void OnInitializeFinishedNativeImpl(CallbackResultNative callbackResultNative)
        {
            Base.CallbackResult callbackResult = new Base.CallbackResult();
            TryCatchExecute(() =>
            {
                callbackResult = callbackResultNative.ToExternStruct();
            }
            , ref callbackResult);

            var wrapper = ICallbackObject.callbackContainer.Find<Base.OnInitializeFinished>(callbackResult.callerIdentifier);
            if (wrapper != null)
            {
                wrapper.ManagedCallback?.Invoke(callbackResult);
                // Initialize completes once, so the wrapper is disposed right after its single
                // invocation, the same as the restart handler.
                wrapper.Dispose();
            }
        }

        /// <summary>
        /// Kept in a static field for the reason given on
        /// OnRestartAppIfNecessaryAsyncFinishedNativeDelegate. Pass this field, not the method
        /// group, to Base_Initialize.
        /// </summary>
        internal static readonly OnInitializeFinishedNative OnInitializeFinishedNativeDelegate = OnInitializeFinishedNativeImpl;

        internal class OnInitializeFinishedWrapper : ICallbackWrapper<Base.OnInitializeFinished>
        {
            public OnInitializeFinishedWrapper(Base.OnInitializeFinished cb)
            : base(cb)
            {
            }
        }

        /// <summary>
        /// Binds to the Base_InitializeSharp export. The callerIdentifier and onFinished pair works
        /// the same way as in Base_RestartAppIfNecessaryAsync.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, EntryPoint = "Base_InitializeSharp", CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern void Base_Initialize(
            [MarshalAs(UnmanagedType.U8)]ulong callerIdentifier,
            [MarshalAs(UnmanagedType.Struct)]ref CaldafenPCInitializeParamNative initParam,
            [MarshalAs(UnmanagedType.FunctionPtr)] OnInitializeFinishedNative onFinished);
        #endregion

        #region UnInitialize
        /// <summary>
        /// Synchronous calls like this one report their outcome as a ResultNative returned by
        /// value. Convert it with ToExternStruct to read sdkName as a string.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_UnInitialize();
        #endregion

        #region RunCallback
        /// <summary>
        /// Takes no arguments and returns nothing, so any failure inside it is invisible to the
        /// managed side.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern void Base_RunCallback();

        /// <summary>
        /// Same entry point family as Base_RunCallback, but with a wait limit in milliseconds given
        /// as an unsigned 32-bit value.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern void Base_RunCallbackWithTimeout(
            [MarshalAs(UnmanagedType.U4)]uint timeoutMillisec);
        #endregion

        #region GetAccessToken
        /// <summary>
        /// The caller supplies both the buffer pointer and its size, and the native side writes
        /// into that memory. The buffer must be allocated before the call and freed by the caller
        /// afterwards.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_GetAccessToken(
            [MarshalAs(UnmanagedType.SysInt)]IntPtr accessToken,
            [MarshalAs(UnmanagedType.U4)]uint size);

        /// <summary>
        /// Unlike the restart and initialize delegates, this one sets no CharSet. The token's
        /// string arrives as an IntPtr and is decoded separately in
        /// CaldafenPCTokenNative.ToExternStruct.
        /// </summary>
        [UnmanagedFunctionPointer(BaseConstant.NativeCallbackCallingConvention)]
        internal delegate void OnRenewTokenFinishedNative([MarshalAs(UnmanagedType.Struct)]CallbackResultNative callbackResultNative,
            [MarshalAs(UnmanagedType.Struct)]CaldafenPCTokenNative tokenNative);

        /// <summary>
        /// The _NotDispose suffix matches the body: the wrapper is invoked but never disposed here.
        /// The registration therefore outlives each notification, and token renewals can be
        /// reported more than once under the same identifier.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnRenewTokenFinishedNative))]
        internal static void OnRenewTokenFinishedNativeImpl_NotDispose(CallbackResultNative callbackResultNative, CaldafenPCTokenNative tokenNative)
        {
            Base.CallbackResult callbackResult = new Base.CallbackResult();
            // If the result converts but the token conversion throws, the callback still runs and
            // receives this default token.
            Base.CaldafenPCToken token = new Base.CaldafenPCToken();
            TryCatchExecute(() =>
            {
                callbackResult = callbackResultNative.ToExternStruct();
                token = tokenNative.ToExternStruct();
            }
            , ref callbackResult);

            var wrapper = ICallbackObject.callbackContainer.Find<Base.OnRenewTokenFinished>(callbackResult.callerIdentifier);
            // Both null-conditional operators make a missing wrapper or a null callback a no-op.
            // Nothing is disposed, for the reason given on the method.
            wrapper?.ManagedCallback?.Invoke(callbackResult, token);
        }

        internal static readonly OnRenewTokenFinishedNative OnRenewTokenFinishedNativeDelegate = OnRenewTokenFinishedNativeImpl_NotDispose;

        internal class OnRenewTokenFinishedWrapper : ICallbackWrapper<Base.OnRenewTokenFinished>
        {
            public OnRenewTokenFinishedWrapper(Base.OnRenewTokenFinished cb)
                : base(cb)
            {
            }
        }

        /// <summary>
        /// Registers the renewal callback under callerIdentifier. The wrapper must stay registered
        /// for as long as renewals should reach managed code.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, EntryPoint = "Base_AccessTokenRenewedSharp", CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern void Base_AccessTokenRenewed(
            [MarshalAs(UnmanagedType.U8)]ulong callerIdentifier,
            [MarshalAs(UnmanagedType.FunctionPtr)] OnRenewTokenFinishedNative onFinished);
        #endregion

        #region GetUser
        /// <summary>
        /// The struct is passed by reference, so native code fills its fields in place. Its string
        /// pointers are read by CaldafenPCUserNative.ToExternStruct and are never freed on the
        /// managed side.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_GetUser(
            [MarshalAs(UnmanagedType.Struct)]ref CaldafenPCUserNative user);
        #endregion

        #region GetGds
        /// <summary>
        /// Same in-place fill pattern as Base_GetUser, converted afterwards with
        /// CaldafenPCGdsNative.ToExternStruct.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_GetGds(
            [MarshalAs(UnmanagedType.Struct)]ref CaldafenPCGdsNative gds);
        #endregion

        #region GetSignin
        /// <summary>
        /// Same in-place fill pattern, converted with CaldafenPCSigninNative.ToExternStruct.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_GetSignin(
            [MarshalAs(UnmanagedType.Struct)]ref CaldafenPCSigninNative signin);
        #endregion

        #region SetLanguage
        /// <summary>
        /// The enum crosses the boundary as its underlying integer, so its member values must match
        /// the native enumeration one for one.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_SetLanguage(Base.CaldafenLanguage language);
        #endregion

        #region OverImmersion
        [UnmanagedFunctionPointer(BaseConstant.NativeCallbackCallingConvention)]
        internal delegate void OnOverImmersionFinishedNative([MarshalAs(UnmanagedType.Struct)]CallbackResultNative callbackResultNative,
            [MarshalAs(UnmanagedType.Struct)]CaldafenPCOverImmersionNative overImmersionNative);

        /// <summary>
        /// A repeating notification, handled like token renewal: the wrapper is looked up and
        /// invoked but not disposed.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnOverImmersionFinishedNative))]
        internal static void OnOverImmersionFinishedNativeImpl_NotDispose(CallbackResultNative callbackResultNative, CaldafenPCOverImmersionNative overImmersionNative)
        {
            Base.CallbackResult callbackResult = new Base.CallbackResult();
            Base.CaldafenPCOverImmersion overImmersion = new Base.CaldafenPCOverImmersion();

            TryCatchExecute(() =>
            {
                callbackResult = callbackResultNative.ToExternStruct();
                overImmersion = overImmersionNative.ToExternStruct();

            }, ref callbackResult);

            var wrapper = ICallbackObject.callbackContainer.Find<Base.OnOverImmersionFinished>(callbackResult.callerIdentifier);
            // The converted overImmersion is passed even when only the result part converted, in
            // which case it keeps its default fields.
            wrapper?.ManagedCallback?.Invoke(callbackResult, overImmersion);
        }

        internal static readonly OnOverImmersionFinishedNative OnOverImmersionFinishedNativeDelegate = OnOverImmersionFinishedNativeImpl_NotDispose;

        internal class OnOverImmersionFinishedWrapper : ICallbackWrapper<Base.OnOverImmersionFinished>
        {
            public OnOverImmersionFinishedWrapper(Base.OnOverImmersionFinished cb)
                : base(cb)
            {
            }
        }

        [DllImport(BaseConstant.NativeDllName, EntryPoint = "Base_OverImmersionNotificationSharp", CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern void Base_OverImmersionNotification(
            [MarshalAs(UnmanagedType.U8)]ulong callerIdentifier,
            [MarshalAs(UnmanagedType.FunctionPtr)] OnOverImmersionFinishedNative onFinished);
        #endregion

        #region Shutdown
        [UnmanagedFunctionPointer(BaseConstant.NativeCallbackCallingConvention)]
        internal delegate void OnShutdownFinishedNative([MarshalAs(UnmanagedType.Struct)]CallbackResultNative callbackResultNative,
        [MarshalAs(UnmanagedType.Struct)]CaldafenPCShutdownNative shutdownNative);

        /// <summary>
        /// A repeating notification with the same no-dispose handling as over-immersion.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnShutdownFinishedNative))]
        internal static void OnShutdownFinishedNativeImpl_NotDispose(CallbackResultNative callbackResultNative, CaldafenPCShutdownNative shutdownNative)
        {
            Base.CallbackResult callbackResult = new Base.CallbackResult();
            Base.CaldafenPCShutdown shutdown = new Base.CaldafenPCShutdown();

            TryCatchExecute(() =>
            {
                callbackResult = callbackResultNative.ToExternStruct();
                shutdown = shutdownNative.ToExternStruct();

            }, ref callbackResult);

            var wrapper = ICallbackObject.callbackContainer.Find<Base.OnShutdownFinished>(callbackResult.callerIdentifier);
            // A missing wrapper or a null callback makes this a no-op, and the registration is
            // left in place.
            wrapper?.ManagedCallback?.Invoke(callbackResult, shutdown);
        }

        internal static readonly OnShutdownFinishedNative OnShutdownFinishedNativeDelegate = OnShutdownFinishedNativeImpl_NotDispose;

        internal class OnShutdownFinishedWrapper : ICallbackWrapper<Base.OnShutdownFinished>
        {
            public OnShutdownFinishedWrapper(Base.OnShutdownFinished cb)
                : base(cb)
            {
            }
        }

        /// <summary>
        /// Registers the shutdown notice callback under callerIdentifier. It works the same way as
        /// Base_OverImmersionNotification.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, EntryPoint = "Base_ShutdownNotificationSharp", CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern void Base_ShutdownNotification(
            [MarshalAs(UnmanagedType.U8)]ulong callerIdentifier,
            [MarshalAs(UnmanagedType.FunctionPtr)] OnShutdownFinishedNative onFinished);
        #endregion

        #region TraceHint
        /// <summary>
        /// Native code fills the trace hint in place. All five fields are string pointers, decoded
        /// later by ToExternStruct.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_GetTraceHint(
            [MarshalAs(UnmanagedType.Struct)]ref CaldafenPCTraceHintNative traceHint);
        #endregion

        #region GameProfile
        /// <summary>
        /// The struct must come from CaldafenPCGameProfileNative.ToNativeStruct and be disposed
        /// after this call returns. Otherwise worldId points at freed memory or leaks.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_SetGameProfile(
            [MarshalAs(UnmanagedType.Struct)]ref CaldafenPCGameProfileNative gameProfile);
        #endregion
        #region OpenExternalUrl
        /// <summary>
        /// A one-shot callback: the handler below disposes the wrapper after invoking it.
        /// </summary>
        [UnmanagedFunctionPointer(BaseConstant.NativeCallbackCallingConvention)]
        internal delegate void OnOpenExternalUrlFinishedNative([MarshalAs(UnmanagedType.Struct)]CallbackResultNative callbackResultNative);

        [MonoPInvokeCallback(typeof(OnOpenExternalUrlFinishedNative))]
        internal static void OnOpenExternalUrlFinishedNativeImpl(CallbackResultNative callbackResultNative)
        {
            Base.CallbackResult callbackResult = new Base.CallbackResult();
            TryCatchExecute(() =>
            {
                callbackResult = callbackResultNative.ToExternStruct();
            }
            , ref callbackResult);

            var wrapper = ICallbackObject.callbackContainer.Find<Base.OnOpenExternalUrlFinished>(callbackResult.callerIdentifier);
            if (wrapper != null)
            {
                wrapper.ManagedCallback?.Invoke(callbackResult);
                // Disposed after its single invocation, because each URL request is answered once.
                wrapper.Dispose();
            }
        }

        internal static readonly OnOpenExternalUrlFinishedNative OnOpenExternalUrlFinishedNativeDelegate = OnOpenExternalUrlFinishedNativeImpl;

        internal class OnOpenExternalUrlFinishedWrapper : ICallbackWrapper<Base.OnOpenExternalUrlFinished>
        {
            public OnOpenExternalUrlFinishedWrapper(Base.OnOpenExternalUrlFinished cb)
                : base(cb)
            {
            }
        }

        /// <summary>
        /// LPWStr passes the url as a null-terminated UTF-16 copy. The marshaler owns that copy
        /// only for the duration of this call.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, EntryPoint = "Base_OpenExternalUrlSharp", CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern void Base_OpenExternalUrl(
            [MarshalAs(UnmanagedType.U8)]ulong callerIdentifier,
            [MarshalAs(UnmanagedType.LPWStr)] string url,
            [MarshalAs(UnmanagedType.FunctionPtr)] OnOpenExternalUrlFinishedNative onFinished);

        #endregion

        #region GetVersion
        /// <summary>
        /// Like Base_GetAccessToken, the caller provides the buffer and its size, and the native
        /// side writes the version into it.
        /// </summary>
        [DllImport(BaseConstant.NativeDllName, CallingConvention = BaseConstant.NativeAPICallingConvention)]
        public static extern ResultNative Base_GetVersion(
            [MarshalAs(UnmanagedType.SysInt)]IntPtr version,
            [MarshalAs(UnmanagedType.U4)]uint size);
        #endregion

        

        #region ExternStruct
        /// <summary>
        /// Pack = 4 caps field alignment at four bytes, so the layout matches a native struct built
        /// with the same packing. The pointer's size follows the process bitness: on 64-bit this
        /// struct is 8 + 4 + 4 = 16 bytes, and on 32-bit it is 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct ResultNative : IFromCpp<Base.Result>
        {
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr sdkName;
            [MarshalAs(UnmanagedType.U4)]
            public uint methodCode;
            [MarshalAs(UnmanagedType.U4)]
            public uint resultCode;

            /// <summary>
            /// Copies the codes and decodes sdkName into a managed string. exceptionMessage starts
            /// empty because the native result carries no such field.
            /// </summary>
            public Base.Result ToExternStruct()
            {
                return new Base.Result()
                {
                    sdkName = BaseUtil.NativePtrToManagedStr(this.sdkName, true),
                    methodCode = this.methodCode,
                    resultCode = this.resultCode,
                    exceptionMessage = string.Empty,
                };
            }

            public override string ToString()
            {
                // The IntPtr is formatted as its numeric address, not as its string contents. Call
                // ToExternStruct to see the text.
                return string.Format("ResultNative[\nsdkName={0},\nmethodCode={1},\nresultCode={2}]",
                    this.sdkName,
                    this.methodCode,
                    this.resultCode);
            }
        }

        /// <summary>
        /// The embedded ResultNative is laid out inline. On 64-bit with Pack = 4, result takes
        /// offsets 0–15, errorMessage takes 16, externalError takes 24, and callerIdentifier sits
        /// at 28 instead of 32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct CallbackResultNative : IFromCpp<Base.CallbackResult>
        {
            [MarshalAs(UnmanagedType.Struct)]
            public ResultNative result;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr errorMessage;
            [MarshalAs(UnmanagedType.I4)]
            public int externalError;
            [MarshalAs(UnmanagedType.U8)]
            public ulong callerIdentifier;

            /// <summary>
            /// Converts the nested result first and then decodes errorMessage. callerIdentifier is
            /// copied unchanged because the handlers use it as the lookup key.
            /// </summary>
            public Base.CallbackResult ToExternStruct()
            {
                return new Base.CallbackResult()
                {
                    result = this.result.ToExternStruct(),
                    errorMessage = BaseUtil.NativePtrToManagedStr(this.errorMessage, true),
                    externalError = this.externalError,
                    callerIdentifier = this.callerIdentifier,
                };
            }

            public override string ToString()
            {
                return string.Format("CallbackResultNative[\nResult={0},\nerrorMessage={1},\nexternalError={2},\ncallerIdentifier={3}]",
                    this.result,
                    this.errorMessage,
                    this.externalError,
                    this.callerIdentifier);
            }
        }

        /// <summary>
        /// An outbound struct. ToNativeStruct allocates three native strings, and Dispose frees
        /// them. The native call that receives it must finish before Dispose runs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCInitializeParamNative : IDisposable, IToCpp<CaldafenPCInitializeParamNative, Base.CaldafenPCInitializeParam>
        {
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr environment;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr gameId;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr applicationKey;

            /// <summary>
            /// Frees all three pointers but does not reset the fields. Disposing a second copy that
            /// holds the same pointers would free them again.
            /// </summary>
            public void Dispose()
            {
                BaseUtil.FreeNativePtrFromManagedData(environment);
                BaseUtil.FreeNativePtrFromManagedData(gameId);
                BaseUtil.FreeNativePtrFromManagedData(applicationKey);
            }

            /// <summary>
            /// Writes the new pointers into this instance and returns a copy of it. The copy and
            /// the original hold the same addresses, so only one of them should be disposed.
            /// </summary>
            public CaldafenPCInitializeParamNative ToNativeStruct(Base.CaldafenPCInitializeParam externStruct)
            {
                environment = BaseUtil.ManagedStrToNativePtr(externStruct.environment, true);
                gameId = BaseUtil.ManagedStrToNativePtr(externStruct.gameId, true);
                applicationKey = BaseUtil.ManagedStrToNativePtr(externStruct.applicationKey, true);

                return this;
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCInitializeParamNative[\nenvironment={0},\ngameId={1},\napplicationKey={2}]",
                    this.environment,
                    this.gameId,
                    this.applicationKey);
            }
        }

        /// <summary>
        /// expireIn is copied as a signed 32-bit value. accessToken is decoded from its pointer in
        /// ToExternStruct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCTokenNative : IFromCpp<Base.CaldafenPCToken>
        {
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr accessToken;
            [MarshalAs(UnmanagedType.I4)]
            public int expireIn;

            public Base.CaldafenPCToken ToExternStruct()
            {
                return new Base.CaldafenPCToken()
                {
                    accessToken = BaseUtil.NativePtrToManagedStr(this.accessToken, true),
                    expireIn = this.expireIn,
                };
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCTokenNative[\naccessToken={0},expireIn={1}]"
                    ,this.accessToken
                    ,this.expireIn);
            }
        }

        /// <summary>
        /// With Pack = 4 on 64-bit, memberNumber is at 0, nickname at 8, gameUserId at 16 and
        /// userProfileImageUrl at 24.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCUserNative : IFromCpp<Base.CaldafenPCUser>
        {
            [MarshalAs(UnmanagedType.U8)]
            public ulong memberNumber;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr nickname;
            [MarshalAs(UnmanagedType.U8)]
            public ulong gameUserId;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr userProfileImageUrl;

            public Base.CaldafenPCUser ToExternStruct()
            {
                return new Base.CaldafenPCUser()
                {
                    memberNumber = this.memberNumber,
                    nickname = BaseUtil.NativePtrToManagedStr(this.nickname, true),
                    gameUserId = this.gameUserId,
                    userProfileImageUrl = BaseUtil.NativePtrToManagedStr(this.userProfileImageUrl, true),
                };
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCUserNative[\nmemberNumber={0},\nnickname={1},\ngameUserId={2},\nuserProfileImageUrl={3}]"
                    , this.memberNumber
                    , this.nickname
                    , this.gameUserId
                    , this.userProfileImageUrl);
            }
        }

        /// <summary>
        /// isDefault is one byte. With Pack = 4, nation starts at offset 4 rather than 8 on 64-bit,
        /// and utcOffset follows the third pointer as a signed 32-bit value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCGdsNative : IFromCpp<Base.CaldafenPCGds>
        {
            [MarshalAs(UnmanagedType.I1)]
            public bool isDefault;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr nation;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr regulation;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr timeZone;
            [MarshalAs(UnmanagedType.I4)]
            public int utcOffset;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr language;

            public Base.CaldafenPCGds ToExternStruct()
            {
                return new Base.CaldafenPCGds()
                {
                    isDefault = this.isDefault,
                    nation = BaseUtil.NativePtrToManagedStr(this.nation, true),
                    regulation = BaseUtil.NativePtrToManagedStr(this.regulation, true),
                    timeZone = BaseUtil.NativePtrToManagedStr(this.timeZone, true),
                    utcOffset = this.utcOffset,
                    language = BaseUtil.NativePtrToManagedStr(this.language, true)
                };
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCGdsNative[\nisDefault={0},\nnation={1}," +
                    "\nregulation={2},\ntimeZone={3},\nutcOffset={4},\nlanguage={5}]"
                    , this.isDefault
                    , this.nation
                    , this.regulation
                    , this.timeZone
                    , this.utcOffset
                    , this.language);
            }
        }

        /// <summary>
        /// The two one-byte bools sit at offsets 0 and 1, so nationality starts at offset 4 after
        /// two bytes of padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCSigninNative : IFromCpp<Base.CaldafenPCSignin>
        {
            [MarshalAs(UnmanagedType.I1)]
            public bool personVerify;
            [MarshalAs(UnmanagedType.I1)]
            public bool emailVerify;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr nationality;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr providerCode;
            [MarshalAs(UnmanagedType.I4)]
            public int accountType;

            public Base.CaldafenPCSignin ToExternStruct()
            {
                return new Base.CaldafenPCSignin()
                {
                    personVerify = this.personVerify,
                    emailVerify = this.emailVerify,
                    nationality = BaseUtil.NativePtrToManagedStr(this.nationality, true),
                    providerCode = BaseUtil.NativePtrToManagedStr(this.providerCode, true),
                    accountType = this.accountType
                };
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCSigninNative[\npersonVerify={0},\nemailVerify={1}," +
                    "\nnationality={2},\naccountType={3}]"
                    , this.personVerify
                    , this.emailVerify
                    , this.nationality
                    , this.accountType);
            }
        }

        /// <summary>
        /// An inbound struct for the over-immersion notice. The message pointer is decoded and the
        /// two counts are copied as signed 32-bit values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCOverImmersionNative : IFromCpp<Base.CaldafenPCOverImmersion>
        {
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr warningMessage;
            [MarshalAs(UnmanagedType.I4)]
            public int elapsedTimeInHours;
            [MarshalAs(UnmanagedType.I4)]
            public int minExposureTimeInSeconds;

            public Base.CaldafenPCOverImmersion ToExternStruct()
            {
                return new Base.CaldafenPCOverImmersion()
                {
                    warningMessage = BaseUtil.NativePtrToManagedStr(this.warningMessage,true),
                    elapsedTimeInHours = this.elapsedTimeInHours,
                    minExposureTimeInSeconds = this.minExposureTimeInSeconds
                };
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCOverImmersionNative[\nmessage={0},\nelapsedTimeInHours={1}" +
                    ",\nminExposureTimeInSeconds={2}]"
                    , this.warningMessage
                    , this.elapsedTimeInHours
                    , this.minExposureTimeInSeconds);
            }
        }

        /// <summary>
        /// The first field is a four-byte int, so shutdownMessage starts at offset 4 on either
        /// bitness. exposureTimeInSeconds follows the pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCShutdownNative : IFromCpp<Base.CaldafenPCShutdown>
        {
            [MarshalAs(UnmanagedType.I4)]
            public int inadvanceTimeInMinutes;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr shutdownMessage;
            [MarshalAs(UnmanagedType.I4)]
            public int exposureTimeInSeconds;

            public Base.CaldafenPCShutdown ToExternStruct()
            {
                return new Base.CaldafenPCShutdown()
                {
                    inadvanceTimeInMinutes = this.inadvanceTimeInMinutes,
                    shutdownMessage = BaseUtil.NativePtrToManagedStr(this.shutdownMessage,true),
                    exposureTimeInSeconds = this.exposureTimeInSeconds
                };
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCShutdownNative[\ninadvanceTimeInMinutes={0}," +
                "\nmessage={1},\nexposureTimeInSeconds={2}]"
                , this.inadvanceTimeInMinutes
                , this.shutdownMessage
                , this.exposureTimeInSeconds);
            }
        }

        /// <summary>
        /// All five fields are native string pointers, each decoded by ToExternStruct with the same
        /// NativePtrToManagedStr call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCTraceHintNative : IFromCpp<Base.CaldafenPCTraceHint>
        {
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr sessionId;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr refSessionId;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr uuid;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr serviceProtocol;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr refSourceType;

            public Base.CaldafenPCTraceHint ToExternStruct()
            {
                return new Base.CaldafenPCTraceHint()
                {
                    sessionId = BaseUtil.NativePtrToManagedStr(this.sessionId, true),
                    refSessionId = BaseUtil.NativePtrToManagedStr(this.refSessionId, true),
                    uuid = BaseUtil.NativePtrToManagedStr(this.uuid, true),
                    serviceProtocol = BaseUtil.NativePtrToManagedStr(this.serviceProtocol, true),
                    refSourceType = BaseUtil.NativePtrToManagedStr(this.refSourceType, true)
                };
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCTraceHintNative[\nsessionId={0},\nrefSessionId={1},\nuuid={2}," +
                    "\nserviceProtocol={3},\nrefSourceType={4}]"
                    , this.sessionId
                    , this.refSessionId
                    , this.uuid
                    , this.serviceProtocol
                    , this.refSourceType);
            }
        }

        /// <summary>
        /// Only worldId needs a native allocation, so Dispose frees just that one pointer.
        /// characterNumber travels as a plain 64-bit value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CaldafenPCGameProfileNative : IDisposable, IToCpp<CaldafenPCGameProfileNative, Base.CaldafenPCGameProfile>
        {
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr worldId;
            [MarshalAs(UnmanagedType.I8)]
            public Int64 characterNumber;

            public void Dispose()
            {
                BaseUtil.FreeNativePtrFromManagedData(worldId);
            }

            /// <summary>
            /// As with CaldafenPCInitializeParamNative, this mutates the instance and returns a
            /// copy that shares the allocated worldId pointer.
            /// </summary>
            public CaldafenPCGameProfileNative ToNativeStruct(Base.CaldafenPCGameProfile externStruct)
            {
                worldId = BaseUtil.ManagedStrToNativePtr(externStruct.worldId, true);
                characterNumber = externStruct.characterNumber;

                return this;
            }

            public override string ToString()
            {
                return string.Format("CaldafenPCGameProfileNative[\nworldId={0},\ncharacterNumber={1}]"
                    , this.worldId
                    , this.characterNumber);
            }
        }
        #endregion
    }
}
