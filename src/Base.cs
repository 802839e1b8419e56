/*
 * Wraps a native PC SDK behind static managed calls. Each method converts its managed arguments to
 * a BaseNative struct, calls the native export, and turns the returned ResultNative or native
 * struct back into the public types declared here. An exception raised on the managed side becomes
 * a Result, or a CallbackResult handed to the callback, built from BaseConstant.ManagedDllName and
 * the method's BaseSDKMethod code. Base_RunCallback and Base_RunCallbackWithTimeout are the
 * exceptions and let it propagate. Asynchronous calls give native only a wrapper's
 * CallerIdentifier plus a shared native delegate, and Base_UnInitialize clears the shared
 * callbackContainer, dropping every wrapper registered so far.
 */
using System;
using static Caldafen.PCSDK.BaseCommon;
using static Caldafen.PCSDK.BaseCommon.ICallbackObject;

namespace Caldafen.PCSDK
{
    public static class Base
    {
        /// <summary>
        /// Outcome of one SDK call. methodCode holds a BaseSDKMethod value and resultCode a
        /// BaseSDKResultCode value, both as uint. The failure paths below build it through BaseUtil
        /// from BaseConstant.ManagedDllName, the method code and the caught exception's message.
        /// </summary>
        public struct Result
        {
            public string sdkName;
            public uint methodCode;
            public uint resultCode;
            public string exceptionMessage;

            public Result(string sdkName, uint methodCode, uint resultCode, string exceptionMessage)
            {
                this.sdkName = sdkName;
                this.methodCode = methodCode;
                this.resultCode = resultCode;
                this.exceptionMessage = exceptionMessage;
            }

            public bool IsSuccessful()
            {
                // Only an exact match with SUCCESS (0) counts; every other value, including codes
                // not listed in BaseSDKResultCode, is a failure. For example resultCode 0x13
                // (INVALID_ACCESS_TOKEN) gives false.
                return resultCode == (uint)BaseSDKResultCode.SUCCESS;
            }

            public override string ToString()
            {
                return $"Result[\nsdkName={sdkName},\nmethodCode={methodCode},\nresultCode={resultCode},\nexceptionMessage={exceptionMessage}]";
            }
        }

        /// <summary>
        /// Payload that every asynchronous callback receives first. callerIdentifier is a ulong
        /// like the ids wrappers pass to native, and BaseCommon.TryCatchExecute writes a caught
        /// exception's message into result.exceptionMessage through a ref to this struct.
        /// </summary>
        public struct CallbackResult
        {
            public Result result;
            public string errorMessage;
            public int externalError;
            public ulong callerIdentifier;

            public CallbackResult(Result result, string errorMessage, int externalError, ulong callerIdentifier)
            {
                this.result = result;
                this.errorMessage = errorMessage;
                this.externalError = externalError;
                this.callerIdentifier = callerIdentifier;
            }

            public override string ToString()
            {
                return $"CallbackResult[\nResult={result},\nerrorMessage={errorMessage},\nexternalError={externalError},\ncallerIdentifier={callerIdentifier}]";
            }
        }

        /// <summary>
        /// Input to Base_Initialize and both restart checks; each converts it with
        /// CaldafenPCInitializeParamNative.ToNativeStruct and disposes the native copy once the
        /// native call has returned.
        /// </summary>
        public struct CaldafenPCInitializeParam
        {
            public string environment;
            public string gameId;
            public string applicationKey;

            public override string ToString()
            {
                return $"CaldafenPCInitializeParam[\nenvironment={environment},\ngameId={gameId},\napplicationKey={applicationKey}]";
            }
        }

        /// <summary>
        /// Delivered through OnRenewTokenFinished. When the managed layer catches an exception the
        /// callback gets default instead, so accessToken is null and expireIn is 0.
        /// </summary>
        public struct CaldafenPCToken
        {
            public string accessToken;
            public int expireIn;

            public override string ToString()
            {
                return $"CaldafenPCToken[\naccessToken={accessToken},expireIn={expireIn}]";
            }
        }

        /// <summary>
        /// Filled by Base_GetUser from CaldafenPCUserNative.ToExternStruct; both ids are unsigned
        /// 64-bit values.
        /// </summary>
        public struct CaldafenPCUser
        {
            public UInt64 memberNumber;
            public string nickname;
            public UInt64 gameUserId;
            public string userProfileImageUrl;

            public override string ToString()
            {
                return $"CaldafenPCUser[\nmemberNumber={memberNumber},\nnickname={nickname},\ngameUserId={gameUserId},\nuserProfileImageUrl={userProfileImageUrl}]";
            }
        }
        /// <summary>
        /// Filled by Base_GetGds through CaldafenPCGdsNative.ToExternStruct.
        /// </summary>
        public struct CaldafenPCGds
        {
            public bool isDefault;
            public string nation;
            public string regulation;
            public string timeZone;
            public int utcOffset;
            public string language;

            public override string ToString()
            {
                return $"CaldafenPCGds[\nisDefault={isDefault},\nnation={nation}," +
                    $"\nregulation={regulation},\ntimeZone={timeZone},\nutcOffset={utcOffset},\nlanguage={language}]";
            }
        }

        /// <summary>
        /// Filled by Base_GetSignin through CaldafenPCSigninNative.ToExternStruct.
        /// </summary>
        public struct CaldafenPCSignin
        {
            public bool personVerify;
            public bool emailVerify;
            public string nationality;
            public string providerCode;
            public int accountType;

            public override string ToString()
            {
                return $"CaldafenPCSignin[\npersonVerify={personVerify},\nemailVerify={emailVerify},\nnationality={nationality}," +
                    $"\nproviderCode={providerCode},\naccountType={accountType}]";
            }
        }

        /// <summary>
        /// Payload of OnOverImmersionFinished; it arrives as default, with a null message and zero
        /// counts, when the managed layer catches an exception while registering.
        /// </summary>
        public struct CaldafenPCOverImmersion
        {
            public string warningMessage;
            public int elapsedTimeInHours;
            public int minExposureTimeInSeconds;

            public override string ToString()
            {
                return $"CaldafenPCOverImmersion[\nmessage={warningMessage},\nelapsedTimeInHours={elapsedTimeInHours},\nminExposureTimeInSeconds={minExposureTimeInSeconds}]";
            }
        }

        /// <summary>
        /// Payload of OnShutdownFinished; it arrives as default when the managed layer catches an
        /// exception while registering.
        /// </summary>
        public struct CaldafenPCShutdown
        {
            public int inadvanceTimeInMinutes;
            public string shutdownMessage;
            public int exposureTimeInSeconds;
            public override string ToString()
            {
                return $"CaldafenPCShutdown[\ninadvanceTimeInMinutes={inadvanceTimeInMinutes},\nshutdownMessage={shutdownMessage},\nexposureTimeInSeconds={exposureTimeInSeconds}]";
            }
        }

        /// <summary>
        /// Filled by Base_GetTraceHint; all five fields are strings copied out of
        /// CaldafenPCTraceHintNative.
        /// </summary>
        public struct CaldafenPCTraceHint
        {
            public string sessionId;
            public string refSessionId;
            public string uuid;
            public string serviceProtocol;
            public string refSourceType;

            public override string ToString()
            {
                return $"CaldafenPCTraceHint[\nsessionId={sessionId},\nrefSessionId={refSessionId},\nuuid={uuid},\nserviceProtocol={serviceProtocol},\nrefSourceType={refSourceType}]";
            }
        }

        /// <summary>
        /// Input only: Base_SetGameProfile converts it to CaldafenPCGameProfileNative and disposes
        /// that copy after the native call.
        /// </summary>
        public struct CaldafenPCGameProfile
        {
            public string worldId;
            public Int64 characterNumber;

            public override string ToString()
            {
                return $"CaldafenPCGameProfile[\nworldId={worldId},\ncharacterNumber={characterNumber}]";
            }
        }

        /// <summary>
        /// Identifies the operation in Result.methodCode. Managed failure paths convert the member
        /// with Convert.ToUInt32, so GET_USER becomes 66 (0x42). Base_GetOverImmersion and
        /// Base_GetShutdown report OVER_IMMERSION_NOTIFICATION and SHUTDOWN_NOTIFICATION, and
        /// Base_GetRenewToken reports ACCESS_TOKEN_RENEWED, because they share those native calls.
        /// </summary>
        public enum BaseSDKMethod
        {
            INITIALIZE = 0x00000001,
            UNINITIALIZE = 0x00000002,
            INTERNAL_SEND_81PLUG = 0x00000003,
            INTERNAL_UPDATE_81PLUG = 0x00000004,
            GET_VERSION = 0x00000005,

            GET_ACCESS_TOKEN = 0x00000040,
            ACCESS_TOKEN_RENEWED = 0x00000041,
            GET_USER = 0x00000042,
            SET_LANGUAGE = 0x00000043,
            OVER_IMMERSION_NOTIFICATION = 0x00000044,
            SHUTDOWN_NOTIFICATION = 0x00000045,
            LOG_ADD = 0x00000046,
            GET_TRACE_HINT = 0x00000047,
            SET_GAME_PROFILE = 0x00000048,
            GET_GDS = 0x00000049,
            GET_SIGNIN = 0x0000004A,
            RESTART_APP_IF_NECESSARY = 0x0000004B,
            RESTART_APP_IF_NECESSARY_ASYNC = 0x0000004C,
            OPEN_EXTERNAL_URL = 0x0000004D,

            INTERNAL_SET_PLAYTIME_REPORT = 0x00000060,
            INTERNAL_OPERATOR_REPORT_PLAYTIME = 0x00000061,
            INTERNAL_GAME_EXIT_REPORT_PLAYTIME = 0x00000062,
            INTERNAL_FILE_SAVE_UNSET_PLAYTIME = 0x00000063,
            INTERNAL_FAILED_PLAYTIME_TRANSFERS = 0x00000064,
            INTERNAL_OPERATOR_REPORT_CONCURRENT_USER = 0x00000065,
            INTERNAL_SERVER_CONFIG = 0x00000066,
            INTERNAL_GDS_INFO = 0x00000067,
            INTERNAL_GAME_CHECKER_LOGIN = 0x00000068,
            INTERNAL_ONSTOVE_LOGIN = 0x00000069,
            INTERNAL_FUNCTION = 0x0000006A,
            INTERNAL_RENEW_GUID_TOKEN = 0x0000006B,
            INTERNAL_RENEW_TOKEN = 0x0000006C,
            INTERNAL_CONVERT_ONLINE_TOKEN = 0x0000006D,

            INTERNAL_TRANSLATE_LANGUAGE = 0x0000006E,
            INTERNAL_GET_GAMEMETA = 0x0000006F,
            FORCE_REFRESH_TOKEN = 0x00000070,

            GET_RENEW_TOKEN_TO_PRIVATE = 0x00000071,
        }

        /// <summary>
        /// Values stored in Result.resultCode; IsSuccessful accepts only SUCCESS. Every member lies
        /// between 0x00 and 0xFF.
        /// </summary>
        public enum BaseSDKResultCode
        {
            SUCCESS = 0x00000000,
            FAIL = 0x00000001,
            INVALID_CONFIG = 0x00000002,
            INVALID_LOG_LEVEL = 0x00000003,
            INVALID_LOG_PATH = 0x00000004,
            INVALID_PARAM = 0x00000005,
            BASE_NOT_INITIALIZED = 0x00000010,
            NOT_INITIALIZED = 0x00000011,
            ALREADY_INITIALIZED = 0x00000012,
            INVALID_ACCESS_TOKEN = 0x00000013,
            NULL_TOKEN_ENTITY = 0x00000014,
            NULL_ENTITY = 0x00000015,
            HTTP_ERROR = 0x00000016,
            RESPONSE_ERROR = 0x00000017,
            RESPONSE_INVALID_CODE = 0x00000018,
            RESPONSE_VALUE_IS_NULL = 0x00000019,
            RESPONSE_INVALID_VALUE_FORMAT = 0x0000001A,
            LOG_81PLUG_ERROR = 0x0000001B,
            UPDATE_81PLUG_FEED_ERROR = 0x0000001C,
            ASYNC_OPERATION_IN_PROGRESS = 0x0000001D,
            BASE_UNINITIALIZED = 0x0000001E,
            LANGUAGE_NOT_SET = 0x00000050,
            EMPTY_TRANSLATED_STRING = 0x00000051,
            NOT_FOUND_REQUIRED_INFORMATION = 0x00000052,
            INVALID_GDS_INFO = 0x00000053,
            NEED_CALDAFEN_LAUNCHER = 0x00000054,
            LAUNCHER_FAILED_CREATE_REQUIRED = 0x00000055,
            RENEW_TOKEN_MAX_RETRY_COUNT_EXCEEDED = 0x00000056,
            IPC_CONNECT_FAILED = 0x00000057,
            IPC_AES_KEY_NOT_RECEIVED = 0x00000058,
            IPC_TIMEOUT = 0x00000059,

            PCSDK_DLL_NOT_FOUND = 0x000000FB,
            NOT_IMPLEMENTED = 0x000000FC,
            UNMANAGED_EXCEPTION = 0x000000FD,
            MANAGED_EXCEPTION = 0x000000FE,
            UNKNOWN_ERROR = 0x000000FF
        }

        /// <summary>
        /// Every callback takes a CallbackResult first. Delegates that carry a payload get default
        /// for it when the managed layer catches an exception, and
        /// OnRestartAppIfNecessaryAsyncFinished gets false.
        /// </summary>
        public delegate void OnInitializeFinished(CallbackResult result);
        public delegate void OnRenewTokenFinished(CallbackResult result, CaldafenPCToken token);
        public delegate void OnOverImmersionFinished(CallbackResult result, CaldafenPCOverImmersion overImmersion);
        public delegate void OnShutdownFinished(CallbackResult result, CaldafenPCShutdown shutdown);
        public delegate void OnRestartAppIfNecessaryAsyncFinished(CallbackResult result, bool restartAppIfNecessary);
        public delegate void OnOpenExternalUrlFinished(CallbackResult result);

        /// <summary>
        /// Passed unchanged to BaseNative.Base_SetLanguage; system is 0.
        /// </summary>
        public enum CaldafenLanguage
        {
            system = 0x00000000,
            en = 0x00000001,
            ko = 0x00000002,
            ja = 0x00000003,
            zh_cn = 0x00000004,
            zh_tw = 0x00000005,
            de = 0x00000006,
            fr = 0x00000007,
            es = 0x00000008,
            pt = 0x00000009,
            th = 0x0000000A
        }

        public enum WebViewMode
        {
            EXTERNAL = 0x00000000,
            INTERNAL = 0x00000001
        }


        /// <summary>
        /// Synchronous check: it converts the parameters, asks native, disposes the native copy and
        /// returns native's answer. A caught exception yields false, the same value as a native
        /// answer of no restart, so the bool alone does not tell the two apart.
        /// </summary>
        public static bool Base_RestartAppIfNecessary(CaldafenPCInitializeParam initParam)
        {
            try
            {
                BaseNative.CaldafenPCInitializeParamNative nativeParam = new BaseNative.CaldafenPCInitializeParamNative().ToNativeStruct(initParam);
                bool restartAppIfNecessary = BaseNative.Base_RestartAppIfNecessary(ref nativeParam);
                // Disposed only after Base_RestartAppIfNecessary has returned, because the struct
                // is passed to it by ref.
                nativeParam.Dispose();
                return restartAppIfNecessary;
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// Asynchronous variant. With a callback, a wrapper is created and its CallerIdentifier
        /// goes to native with the shared static
        /// OnRestartAppIfNecessaryAsyncFinishedNativeDelegate; without one, native gets id 0 and a
        /// null delegate. waitTimeMillisec is forwarded unchanged. On a caught exception onFinished
        /// runs synchronously on the calling thread with a managed CallbackResult and false.
        /// </summary>
        public static void Base_RestartAppIfNecessaryAsync(CaldafenPCInitializeParam initParam, uint waitTimeMillisec, OnRestartAppIfNecessaryAsyncFinished onFinished)
        {
            try
            {
                BaseNative.CaldafenPCInitializeParamNative nativeParam = new BaseNative.CaldafenPCInitializeParamNative().ToNativeStruct(initParam);

                if (onFinished != null)
                {
                    BaseNative.OnRestartAppIfNecessaryAsyncFinishedWrapper wrapper = new BaseNative.OnRestartAppIfNecessaryAsyncFinishedWrapper(onFinished);
                    BaseNative.Base_RestartAppIfNecessaryAsync(wrapper.CallerIdentifier, ref nativeParam, waitTimeMillisec, BaseNative.OnRestartAppIfNecessaryAsyncFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_RestartAppIfNecessaryAsync(0, ref nativeParam, waitTimeMillisec, null);
                }

                // Runs right after the native call returns, whether or not the callback has fired
                // yet.
                nativeParam.Dispose();
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.RESTART_APP_IF_NECESSARY_ASYNC), ex.Message), false);
            }
        }

        /// <summary>
        /// Same flow as the async restart check: the wrapper id and the shared
        /// OnInitializeFinishedNativeDelegate when a callback is given, 0 and null otherwise, then
        /// the native parameter copy is disposed. A caught exception reaches onFinished with
        /// INITIALIZE as the method code; with no callback it is dropped silently.
        /// </summary>
        public static void Base_Initialize(CaldafenPCInitializeParam initParam, OnInitializeFinished onFinished)
        {
            try
            {
                BaseNative.CaldafenPCInitializeParamNative nativeParam = new BaseNative.CaldafenPCInitializeParamNative().ToNativeStruct(initParam);

                if (onFinished != null)
                {
                    BaseNative.OnInitializeFinishedWrapper wrapper = new BaseNative.OnInitializeFinishedWrapper(onFinished);
                    BaseNative.Base_Initialize(wrapper.CallerIdentifier, ref nativeParam, BaseNative.OnInitializeFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_Initialize(0, ref nativeParam, null);
                }

                nativeParam.Dispose();
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.INITIALIZE), ex.Message));
            }
        }

        /// <summary>
        /// Converts the native result first and clears callbackContainer only afterward. Clearing
        /// drops every registered wrapper of every type, including the renewal and notification
        /// wrappers that stay alive across calls. If the native call or the conversion throws,
        /// Clear is not reached and the container keeps its entries.
        /// </summary>
        public static Result Base_UnInitialize()
        {
            try
            {
                BaseNative.ResultNative nativeResult = BaseNative.Base_UnInitialize();
                Result externResult = nativeResult.ToExternStruct();

                callbackContainer.Clear();

                return externResult;
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.UNINITIALIZE), ex.Message);
            }
        }

        /// <summary>
        /// Forwards to native without converting errors: an exception reaches the caller instead of
        /// becoming a Result, unlike the other methods here.
        /// </summary>
        public static void Base_RunCallback()
        {
            try
            {
                BaseNative.Base_RunCallback();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as Base_RunCallback, with timeoutMillisec forwarded to native unchanged; exceptions
        /// propagate to the caller.
        /// </summary>
        public static void Base_RunCallbackWithTimeout(uint timeoutMillisec)
        {
            try
            {
                BaseNative.Base_RunCallbackWithTimeout(timeoutMillisec);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// String results go through BaseUtil.NativePtrToManagedStr. The lambda lets that helper
        /// call native with a buffer pointer and a size and get a converted Result back.
        /// accessToken is handed to the helper by ref, and the Result returned is the helper's.
        /// </summary>
        public static Result Base_GetAccessToken(ref string accessToken, uint length)
        {
            try
            {
                Func<IntPtr, uint, Result> nativeFunc = (nativePtr, innerSize) => BaseNative.Base_GetAccessToken(nativePtr, innerSize).ToExternStruct();
                return BaseUtil.NativePtrToManagedStr(ref accessToken, nativeFunc, length, true);
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.GET_ACCESS_TOKEN), ex.Message);
            }
        }

        /// <summary>
        /// Registers a listener for token renewals. RemoveByType first drops every
        /// OnRenewTokenFinished wrapper already in callbackContainer, including one left by
        /// Base_GetRenewToken, so only the new wrapper of that type remains. Passing null sends id
        /// 0 and a null delegate to native and skips the removal, so earlier wrappers stay
        /// registered.
        /// </summary>
        public static void Base_AccessTokenRenewed(OnRenewTokenFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    callbackContainer.RemoveByType<OnRenewTokenFinished>();

                    BaseNative.OnRenewTokenFinishedWrapper wrapper = new BaseNative.OnRenewTokenFinishedWrapper(onFinished);
                    // native 에서 콜백이 여러번 호출될수 있으니 해당 콜백의 wrapper는 dispose하지 않는다
                    BaseNative.Base_AccessTokenRenewed(wrapper.CallerIdentifier, BaseNative.OnRenewTokenFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_AccessTokenRenewed(0, null);
                }
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.ACCESS_TOKEN_RENEWED), ex.Message), default);
            }
        }

        /// <summary>
        /// Works like Base_AccessTokenRenewed: the same native call, the same removal by type and
        /// the same ACCESS_TOKEN_RENEWED code on failure, so either method replaces a listener set
        /// by the other.
        /// </summary>
        public static void Base_GetRenewToken(OnRenewTokenFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    callbackContainer.RemoveByType<OnRenewTokenFinished>();

                    BaseNative.OnRenewTokenFinishedWrapper wrapper = new BaseNative.OnRenewTokenFinishedWrapper(onFinished);
                    BaseNative.Base_AccessTokenRenewed(wrapper.CallerIdentifier, BaseNative.OnRenewTokenFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_AccessTokenRenewed(0, null);
                }
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.ACCESS_TOKEN_RENEWED), ex.Message), default);
            }
        }

        /// <summary>
        /// Native fills a default CaldafenPCUserNative through ref, and the converted value is
        /// assigned to user whatever resultCode says, so check IsSuccessful before using it. If an
        /// exception is caught, user keeps the value the caller passed in.
        /// </summary>
        public static Result Base_GetUser(ref CaldafenPCUser user)
        {
            try
            {
                BaseNative.CaldafenPCUserNative nativeUser = new BaseNative.CaldafenPCUserNative();
                BaseNative.ResultNative nativeResult = BaseNative.Base_GetUser(ref nativeUser);
                Result externResult = nativeResult.ToExternStruct();
                user = nativeUser.ToExternStruct();

                return externResult;
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.GET_USER), ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as Base_GetUser: gds is overwritten after the native call regardless of
        /// resultCode, and left untouched when an exception is caught.
        /// </summary>
        public static Result Base_GetGds(ref CaldafenPCGds gds)
        {
            try
            {
                BaseNative.CaldafenPCGdsNative nativeGds = new BaseNative.CaldafenPCGdsNative();
                BaseNative.ResultNative nativeResult = BaseNative.Base_GetGds(ref nativeGds);
                Result externResult = nativeResult.ToExternStruct();
                gds = nativeGds.ToExternStruct();

                return externResult;
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.GET_GDS), ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as Base_GetUser, applied to the sign-in data.
        /// </summary>
        public static Result Base_GetSignin(ref CaldafenPCSignin signin)
        {
            try
            {
                BaseNative.CaldafenPCSigninNative nativeSignin = new BaseNative.CaldafenPCSigninNative();
                BaseNative.ResultNative nativeResult = BaseNative.Base_GetSignin(ref nativeSignin);
                Result externResult = nativeResult.ToExternStruct();
                signin = nativeSignin.ToExternStruct();

                return externResult;
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.GET_SIGNIN), ex.Message);
            }
        }

        /// <summary>
        /// The enum value is passed to native as is, with no range check on the managed side.
        /// </summary>
        public static Result Base_SetLanguage(CaldafenLanguage language)
        {
            try
            {
                BaseNative.ResultNative nativeResult = BaseNative.Base_SetLanguage(language);
                Result externResult = nativeResult.ToExternStruct();

                return externResult;
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.SET_LANGUAGE), ex.Message);
            }
        }

        /// <summary>
        /// Registers the over-immersion listener. As with token renewal, RemoveByType first clears
        /// earlier OnOverImmersionFinished wrappers, so each call replaces the previous listener
        /// instead of adding one; a null callback skips that removal.
        /// </summary>
        public static void Base_OverImmersionNotification(OnOverImmersionFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    callbackContainer.RemoveByType<OnOverImmersionFinished>();

                    BaseNative.OnOverImmersionFinishedWrapper wrapper = new BaseNative.OnOverImmersionFinishedWrapper(onFinished);
                    // native 에서 콜백이 여러번 호출될수 있으니 해당 콜백의 wrapper는 dispose하지 않는다
                    BaseNative.Base_OverImmersionNotification(wrapper.CallerIdentifier, BaseNative.OnOverImmersionFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_OverImmersionNotification(0, null);
                }
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName,
                                     Convert.ToUInt32(BaseSDKMethod.OVER_IMMERSION_NOTIFICATION), ex.Message),
                                     default);
            }
        }

        /// <summary>
        /// Same native call, removal and failure code as Base_OverImmersionNotification, so the two
        /// methods replace each other's listener.
        /// </summary>
        public static void Base_GetOverImmersion(OnOverImmersionFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    callbackContainer.RemoveByType<OnOverImmersionFinished>();

                    BaseNative.OnOverImmersionFinishedWrapper wrapper = new BaseNative.OnOverImmersionFinishedWrapper(onFinished);
                    // native 에서 콜백이 여러번 호출될수 있으니 해당 콜백의 wrapper는 dispose하지 않는다
                    BaseNative.Base_OverImmersionNotification(wrapper.CallerIdentifier, BaseNative.OnOverImmersionFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_OverImmersionNotification(0, null);
                }
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName,
                                     Convert.ToUInt32(BaseSDKMethod.OVER_IMMERSION_NOTIFICATION), ex.Message),
                                     default);
            }
        }

        /// <summary>
        /// Registers the shutdown listener and replaces any OnShutdownFinished wrapper already
        /// registered. A null callback sends id 0 and a null delegate and leaves earlier wrappers
        /// in place.
        /// </summary>
        public static void Base_ShutdownNotification(OnShutdownFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    callbackContainer.RemoveByType<OnShutdownFinished>();

                    BaseNative.OnShutdownFinishedWrapper wrapper = new BaseNative.OnShutdownFinishedWrapper(onFinished);
                    // native 에서 콜백이 여러번 호출될수 있으니 해당 콜백의 wrapper는 dispose하지 않는다
                    BaseNative.Base_ShutdownNotification(wrapper.CallerIdentifier, BaseNative.OnShutdownFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_ShutdownNotification(0, null);
                }
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName,
                                     Convert.ToUInt32(BaseSDKMethod.SHUTDOWN_NOTIFICATION), ex.Message), default);
            }
        }

        /// <summary>
        /// Same native call, removal and failure code as Base_ShutdownNotification, so each
        /// replaces the other's listener.
        /// </summary>
        public static void Base_GetShutdown(OnShutdownFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    callbackContainer.RemoveByType<OnShutdownFinished>();

                    BaseNative.OnShutdownFinishedWrapper wrapper = new BaseNative.OnShutdownFinishedWrapper(onFinished);
                    // native 에서 콜백이 여러번 호출될수 있으니 해당 콜백의 wrapper는 dispose하지 않는다
                    BaseNative.Base_ShutdownNotification(wrapper.CallerIdentifier, BaseNative.OnShutdownFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_ShutdownNotification(0, null);
                }
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName,
                                     Convert.ToUInt32(BaseSDKMethod.SHUTDOWN_NOTIFICATION), ex.Message), default);
            }
        }

        /// <summary>
        /// Same pattern as Base_GetUser: traceHint is assigned after the native call whatever the
        /// result code.
        /// </summary>
        public static Result Base_GetTraceHint(ref CaldafenPCTraceHint traceHint)
        {
            try
            {
                BaseNative.CaldafenPCTraceHintNative traceHintNative = new BaseNative.CaldafenPCTraceHintNative();
                BaseNative.ResultNative nativeResult = BaseNative.Base_GetTraceHint(ref traceHintNative);
                Result externResult = nativeResult.ToExternStruct();
                traceHint = traceHintNative.ToExternStruct();

                return externResult;
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.GET_TRACE_HINT), ex.Message);
            }
        }

        /// <summary>
        /// Converts the profile, passes the native copy by ref, disposes it once the result has
        /// been converted, and returns a managed Result with SET_GAME_PROFILE when an exception is
        /// caught.
        /// </summary>
        public static Result Base_SetGameProfile(CaldafenPCGameProfile gameProfile)
        {
            try
            {
                BaseNative.CaldafenPCGameProfileNative nativeGameProfile = new BaseNative.CaldafenPCGameProfileNative().ToNativeStruct(gameProfile);
                BaseNative.ResultNative nativeResult = BaseNative.Base_SetGameProfile(ref nativeGameProfile);
                Result externResult = nativeResult.ToExternStruct();

                nativeGameProfile.Dispose();

                return externResult;
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.SET_GAME_PROFILE), ex.Message);
            }
        }

        /// <summary>
        /// url goes to native as a managed string with no conversion struct. There is no
        /// RemoveByType here, unlike the listener registrations, so each call with a callback adds
        /// its own wrapper alongside earlier ones.
        /// </summary>
        public static void Base_OpenExternalUrl(string url, OnOpenExternalUrlFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    BaseNative.OnOpenExternalUrlFinishedWrapper wrapper = new BaseNative.OnOpenExternalUrlFinishedWrapper(onFinished);
                    BaseNative.Base_OpenExternalUrl(wrapper.CallerIdentifier, url, BaseNative.OnOpenExternalUrlFinishedNativeDelegate);
                }
                else
                {
                    BaseNative.Base_OpenExternalUrl(0, url, null);
                }
            }
            catch (Exception ex)
            {
                onFinished?.Invoke(BaseUtil.CreateManagedCallbackResult(BaseConstant.ManagedDllName,
                                     Convert.ToUInt32(BaseSDKMethod.OPEN_EXTERNAL_URL), ex.Message));
            }
        }

        /// <summary>
        /// Same buffer-based flow as Base_GetAccessToken: version is handed to
        /// BaseUtil.NativePtrToManagedStr by ref, and GET_VERSION is the failure code.
        /// </summary>
        public static Result Base_GetVersion(ref string version, uint length)
        {
            try
            {
                Func<IntPtr, uint, Result> nativeFunc = (nativePtr, innerSize) => BaseNative.Base_GetVersion(nativePtr, innerSize).ToExternStruct();
                return BaseUtil.NativePtrToManagedStr(ref version, nativeFunc, length, true);
            }
            catch (Exception ex)
            {
                return BaseUtil.CreateManagedException(BaseConstant.ManagedDllName, Convert.ToUInt32(BaseSDKMethod.GET_VERSION), ex.Message);
            }
        }
    }
}
