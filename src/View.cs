namespace Caldafen.PCSDK
{
    /// <summary>
    /// 웹뷰관련
    /// </summary>
    public static class View
    {
        /// <summary>
        /// 웹뷰 연동의 초기화를 합니다.
        /// </summary>
        public static Base.Result View_Initialize()
        {
            return ViewInternalImpl.View_Initialize();
        }

        /// <summary>
        /// 웹뷰 연동의 해제를 합니다.
        /// </summary>
        public static Base.Result View_UnInitialize()
        {
            return ViewInternalImpl.View_UnInitialize();
        }

        /// <summary>
        /// 특정 화면의 웹뷰를 자동 노출합니다.
        /// </summary>
        /// <param name="mode">웹뷰를 특정 화면 위에 띄울 것인지여부</param>
        /// <param name="onFinished">비동기 콜백함수로 완료되면 호출됩니다.</param>
        public static void View_AutoPopup(Base.WebViewMode mode, OnPopupFinished onFinished)
        {
            ViewInternalImpl.View_AutoPopup(mode, onFinished);
        }
        /// <summary>
        /// 매뉴얼 노출 조건의 웹뷰를 수동 노출합니다.
        /// </summary>
        /// <param name="resourceKey">Caldafen Platform에서 발급받은 고유리소스키</param>
        /// <param name="mode">웹뷰를 특정 화면 위에 띄울 것인지여부</param>
        /// <param name="onFinished">비동기 콜백함수로 완료되면 호출됩니다.</param>
        public static void View_ManualPopup(string resourceKey, Base.WebViewMode mode, OnPopupFinished onFinished)
        {
            ViewInternalImpl.View_ManualPopup(resourceKey,mode, onFinished);
        }
        /// <summary>
        /// 뉴스웹뷰를 노출합니다.
        /// </summary>
        /// <param name="mode">웹뷰를 특정 화면 위에 띄울 것인지여부</param>
        /// <param name="onFinished">비동기 콜백함수로 완료되면 호출됩니다.</param>
        public static void View_NewsPopup(Base.WebViewMode mode, OnPopupFinished onFinished)
        {
            ViewInternalImpl.View_NewsPopup(mode, onFinished);
        }
        /// <summary>
        /// 쿠폰웹뷰를 노출합니다.
        /// </summary>
        /// <param name="mode">웹뷰를 특정 화면 위에 띄울 것인지여부</param>
        /// <param name="onFinished">비동기 콜백함수로 완료되면 호출됩니다.</param>
        public static void View_CouponPopup(Base.WebViewMode mode, OnPopupFinished onFinished)
        {
            ViewInternalImpl.View_CouponPopup(mode, onFinished);
        }
        

        #region Extern Struct

        /// <summary>
        /// In-App팝업 노출 허용여부 설정 (일 단위)               
        /// </summary>
        public struct CaldafenPCPopupDisallowed
        {
            /// <summary>
            /// 팝업 ID (1:업데이트/쿠폰 웹뷰, 2:공지 웹뷰)    
            /// </summary>
            public uint popupId;
            /// <summary>
            /// 팝업 닫기 허용 기한 (일 단위) -1:Day 0:초기화 1:Day 1       
            /// </summary>
            public uint days;

            /// <summary>
            /// Used only for logging.
            /// </summary>
            public override string ToString()
            {
                return $@"CaldafenPCPopupDisallowed[
popupId={popupId},
days={days}]";
            }
        }
        #endregion

        /// <summary>
        /// OnPopupFinished function
        /// </summary>
        /// <param name="result">Result of ViewSDK</param>
        public delegate void OnPopupFinished(Base.CallbackResult result);

        /// <summary>
        /// OnSetPopupDisallowedFinished function
        /// </summary>
        /// <param name="result">Result of ViewSDK</param>
        public delegate void OnSetPopupDisallowedFinished(Base.CallbackResult result);

        /// <summary>
        /// OnFetchWebOpenKeyFinished function
        /// </summary>
        /// <param name="result">Result of ViewSDK</param>
        /// <param name="key">key</param>
        public delegate void OnFetchWebOpenKeyFinished(Base.CallbackResult result, string key);


        /// <summary>
        /// In-App팝업 노출 허용여부 설정 (일 단위).
        /// </summary>
        /// <param name="popupDisallowed">팝업 노출 허용여부</param>
        /// <param name="onFinished">비동기 콜백함수로 완료되면 호출됩니다.</param>
        public static void View_SetPopupDisallowed(CaldafenPCPopupDisallowed popupDisallowed, OnSetPopupDisallowedFinished onFinished)
        {
            ViewInternalImpl.View_SetPopupDisallowed(popupDisallowed, onFinished);
        }

        /// <summary>
        /// in-app 팝업을 모두 닫습니다.
        /// </summary>
        /// <returns>The result of this function delegated to Native SDK.</returns>
        public static Base.Result View_CloseAllPopups()
        {
            return ViewInternalImpl.View_CloseAllPopups();
        }

        /// <summary>
        /// 사전사전 안내 인앱웹에서 오픈 가능한 키값을 조회합니다.
        /// </summary>
        /// <param name="onFinished">비동기 콜백함수로 완료되면 호출됩니다.</param>
        public static void View_FetchWebOpenKey(OnFetchWebOpenKeyFinished onFinished)
        {
            ViewInternalImpl.View_FetchWebOpenKey(onFinished);
        }

        /// <summary>
        /// ViewSDK에서 사용하는 Enum입니다.
        /// </summary>
        public enum ViewSDKMethod
        {
            /// <summary>
            /// These values are sent to the native side and stamped into managed error results;
            /// changing them breaks matching against native error codes.
            /// </summary>
            INITIALIZE = 1,
            UNINITIALIZE = 2,
            INTERNAL_SEND_81PLUG = 3,
            INTERNAL_UPDATE_81PLUG = 4,
            GET_VERSION = 5,
            
            /// <summary>
            /// Within the popup range, each FETCH_ code sits just below its _POPUP code.
            /// </summary>
            FETCH_AUTO = 80,
            AUTO_POPUP = 81,
            FETCH_MANUAL = 82,
            MANUAL_POPUP = 83,
            FETCH_NEWS = 84,
            NEWS_POPUP = 85,
            FETCH_COUPON = 86,
            COUPON_POPUP = 87,
            FETCH_COMMUNITY = 88,
            COMMUNITY_POPUP = 89,
            
            /// <summary>
            /// Popup setting and key methods start at 160, apart from the popup range that starts
            /// at 80.
            /// </summary>
            SET_POPUP_DISALLOWED = 160,
            CLOSE_ALL_POPUPS = 161,
            FETCH_WEB_OPEN_KEY = 162,
        }

        /// <summary>
        /// The values are not in ascending order. The VIEWUI_ codes (80 and up) come after the
        /// 251–255 group, so do not assume an ordered range.
        /// </summary>
        public enum ViewSDKSDKResultCode
        {
            SUCCESS = 0, 
            FAIL = 1,
            INVALID_CONFIG = 2,
            INVALID_LOG_LEVEL = 3,
            INVALID_LOG_PATH = 4,
            INVALID_PARAM = 5,
            
            BASE_NOT_INITIALIZED = 16,
            NOT_INITIALIZED = 17,
            ALREADY_INITIALIZED = 18,
            INVALID_ACCESS_TOKEN = 19,
            NULL_TOKEN_ENTITY = 20,
            NULL_ENTITY = 21,
            HTTP_ERROR = 22,
            RESPONSE_ERROR = 23,
            RESPONSE_INVALID_CODE = 24,
            RESPONSE_VALUE_IS_NULL = 25,
            RESPONSE_INVALID_VALUE_FORMAT = 26,
            LOG_81PLUG_ERROR = 27,
            UPDATE_81PLUG_FEED_ERROR = 28,
            
            /// <summary>
            /// MANAGED_EXCEPTION is the code for errors built on the managed side when a
            /// call throws.
            /// </summary>
            PCSDK_DLL_NOT_FOUND = 251,
            NOT_IMPLEMENTED = 252,
            UNMANAGED_EXCEPTION = 253,
            MANAGED_EXCEPTION = 254,
            UNKNOWN_ERROR = 255,
            VIEWUI_NOT_INITIALIZED = 80,
            VIEWUI_UNINIT_FAILED = 81,
            WEBVIEW_CREATE_FAIL = 82,
            WEBVIEW_LOAD_URL_FAIL = 83,
            WEBVIEW_CLOSE_ALL_FAIL = 84,
        }
        
        /// <summary>
        /// SDK 버전을 조회합니다.
        /// </summary>
        /// <param name="version">버전 문자열 출력 버퍼</param>
        /// <param name="length">버전 문자열 출력 버퍼 길이</param>
        public static Base.Result View_GetVersion(ref string version, uint length) { return ViewInternalImpl.View_GetVersion(ref version, length);}
        
    }
}
