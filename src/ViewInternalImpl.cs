/*
 * Wraps each ViewNative P/Invoke call so that exceptions thrown on the managed side never reach
 * the caller of View. The synchronous calls (initialize, uninitialize, close all, get version)
 * return the native ResultNative converted by ToExternStruct. If one of them throws, they return a
 * Result from BaseUtil.CreateManagedException instead, tagged with ViewConstant.ManagedDllName and
 * the ViewSDKMethod code. The asynchronous calls wrap a non-null callback in a ViewNative wrapper
 * and pass its CallerIdentifier together with a shared static native delegate. Completion is then
 * left to the ViewNative *NativeImpl handlers, which look the wrapper up by that identifier.
 */
using System;

namespace Caldafen.PCSDK
{
    internal static class ViewInternalImpl
    {
        public static Base.Result View_Initialize()
        {
            try
            {
                // The native struct is converted by ToExternStruct so callers only ever see
                // Base.Result.
                BaseNative.ResultNative result = ViewNative.View_Initialize();
                return result.ToExternStruct();
            }
            catch (Exception e)
            {
                // Convert.ToUInt32 turns the enum member into its numeric value, so this error is
                // tagged 1 for INITIALIZE; UNINITIALIZE gives 2, GET_VERSION 5 and
                // CLOSE_ALL_POPUPS 161.
                return BaseUtil.CreateManagedException(ViewConstant.ManagedDllName,
                    Convert.ToUInt32(View.ViewSDKMethod.INITIALIZE), e.Message);
            }
        }

        public static Base.Result View_UnInitialize()
        {
            try
            {
                BaseNative.ResultNative result = ViewNative.View_UnInitialize();
                return result.ToExternStruct();
            }
            catch (Exception e)
            {
                return BaseUtil.CreateManagedException(ViewConstant.ManagedDllName,
                    Convert.ToUInt32(View.ViewSDKMethod.UNINITIALIZE), e.Message);
            }
        }

        public static void View_AutoPopup(Base.WebViewMode mode, View.OnPopupFinished onFinished)
        {

            try
            {
                // Only a non-null callback gets a wrapper; its CallerIdentifier is the key that
                // OnPopupFinishedNativeImpl later matches against callbackResult.callerIdentifier
                // to find and run it.
                if (onFinished != null)
                {
                    ViewNative.OnPopupFinishedWrapper callbackObject =
                        new ViewNative.OnPopupFinishedWrapper(onFinished);
                    // ViewNative's static OnPopupFinishedNativeDelegate is passed rather than the
                    // caller's delegate. The static field keeps it alive while the native side
                    // holds the pointer.
                    ViewNative.View_AutoPopup(callbackObject.CallerIdentifier, mode,
                        ViewNative.OnPopupFinishedNativeDelegate);
                }
                else
                {
                    // Without a callback the native call gets identifier 0 and a null function
                    // pointer, so no completion is reported back.
                    ViewNative.View_AutoPopup(0, mode, null);
                }
            }
            catch (Exception e)
            {
                // An exception from the native call, such as a DllNotFoundException, is reported
                // through the callback itself, synchronously on the calling thread, with method
                // code 81; with no callback the exception is swallowed.
                if (onFinished != null)
                {
                    onFinished.Invoke(BaseUtil.CreateManagedCallbackResult(ViewConstant.ManagedDllName,
                        Convert.ToUInt32(View.ViewSDKMethod.AUTO_POPUP), e.Message));
                }
            }
        }

        public static void View_ManualPopup(string resourceKey, Base.WebViewMode mode, View.OnPopupFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    ViewNative.OnPopupFinishedWrapper callbackObject =
                        new ViewNative.OnPopupFinishedWrapper(onFinished);
                    // resourceKey is passed unchanged; ViewNative marshals it as a UTF-16 string.
                    ViewNative.View_ManualPopup(callbackObject.CallerIdentifier, resourceKey, mode,
                        ViewNative.OnPopupFinishedNativeDelegate);
                }
                else
                {
                    ViewNative.View_ManualPopup(0, resourceKey, mode, null);
                }
            }
            catch (Exception e)
            {
                if (onFinished != null)
                {
                    // Method code 83 identifies MANUAL_POPUP in the managed callback result.
                    onFinished.Invoke(BaseUtil.CreateManagedCallbackResult(ViewConstant.ManagedDllName,
                        Convert.ToUInt32(View.ViewSDKMethod.MANUAL_POPUP), e.Message));
                }
            }
        }

        public static void View_NewsPopup(Base.WebViewMode mode, View.OnPopupFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    ViewNative.OnPopupFinishedWrapper callbackObject =
                        new ViewNative.OnPopupFinishedWrapper(onFinished);
                    // Same identifier-plus-shared-delegate pattern as the auto popup, so
                    // completion also goes through OnPopupFinishedNativeImpl.
                    ViewNative.View_NewsPopup(callbackObject.CallerIdentifier, mode,
                        ViewNative.OnPopupFinishedNativeDelegate);
                }
                else
                {
                    ViewNative.View_NewsPopup(0, mode, null);
                }
            }
            catch (Exception e)
            {
                if (onFinished != null)
                {
                    // Failure is tagged with NEWS_POPUP, numeric 85.
                    onFinished.Invoke(BaseUtil.CreateManagedCallbackResult(ViewConstant.ManagedDllName,
                        Convert.ToUInt32(View.ViewSDKMethod.NEWS_POPUP), e.Message));
                }
            }
        }

        public static void View_CouponPopup(Base.WebViewMode mode, View.OnPopupFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    ViewNative.OnPopupFinishedWrapper callbackObject =
                        new ViewNative.OnPopupFinishedWrapper(onFinished);
                    // The coupon popup shares the popup wrapper type, so its result is routed like
                    // the other popups.
                    ViewNative.View_CouponPopup(callbackObject.CallerIdentifier, mode,
                        ViewNative.OnPopupFinishedNativeDelegate);
                }
                else
                {
                    ViewNative.View_CouponPopup(0, mode, null);
                }
            }
            catch (Exception e)
            {
                if (onFinished != null)
                {
                    onFinished.Invoke(BaseUtil.CreateManagedCallbackResult(ViewConstant.ManagedDllName,
                        Convert.ToUInt32(View.ViewSDKMethod.COUPON_POPUP), e.Message));
                }
            }
        }

        public static void View_SetPopupDisallowed(View.CaldafenPCPopupDisallowed popupDisallowed,
            View.OnSetPopupDisallowedFinished onFinished)
        {
            try
            {
                // The public struct is copied field by field into the native layout before either
                // branch, so both calls pass a reference to this local.
                ViewNative.CaldafenPCPopupDisallowedNative popupDisallowedNative = new ViewNative.CaldafenPCPopupDisallowedNative().ToNativeStruct(popupDisallowed);
                if (onFinished != null)
                {
                    ViewNative.OnSetPopupDisallowedFinishedWrapper callbackObject =
                        new ViewNative.OnSetPopupDisallowedFinishedWrapper(onFinished);
                    // The setting-specific wrapper and delegate are used so that the lookup in
                    // OnSetPopupDisallowedFinishedNativeImpl matches on
                    // OnSetPopupDisallowedFinished.
                    ViewNative.View_SetPopupDisallowed(callbackObject.CallerIdentifier, ref popupDisallowedNative,
                        ViewNative.OnSetPopupDisallowedFinishedNativeDelegate);
                }
                else
                {
                    ViewNative.View_SetPopupDisallowed(0, ref popupDisallowedNative, null);
                }
            }
            catch (Exception e)
            {
                if (onFinished != null)
                {
                    // Tagged with SET_POPUP_DISALLOWED, numeric 160.
                    onFinished.Invoke(BaseUtil.CreateManagedCallbackResult(ViewConstant.ManagedDllName,
                        Convert.ToUInt32(View.ViewSDKMethod.SET_POPUP_DISALLOWED), e.Message));
                }
            }
        }

        public static Base.Result View_CloseAllPopups()
        {
            try
            {
                // Closing popups returns its status directly and needs no callback registration.
                BaseNative.ResultNative result = ViewNative.View_CloseAllPopups();
                return result.ToExternStruct();
            }
            catch (Exception e)
            {
                return BaseUtil.CreateManagedException(ViewConstant.ManagedDllName,
                    Convert.ToUInt32(View.ViewSDKMethod.CLOSE_ALL_POPUPS), e.Message);
            }
        }

        public static void View_FetchWebOpenKey(View.OnFetchWebOpenKeyFinished onFinished)
        {
            try
            {
                if (onFinished != null)
                {
                    ViewNative.OnFetchWebOpenKeyFinishedWrapper callbackObject =
                        new ViewNative.OnFetchWebOpenKeyFinishedWrapper(onFinished);
                    // The key itself comes back only through the callback, converted from a native
                    // pointer in OnFetchWebOpenKeyFinishedNativeImpl.
                    ViewNative.View_FetchWebOpenKey(callbackObject.CallerIdentifier,
                        ViewNative.OnFetchWebOpenKeyFinishedNativeDelegate);
                }
                else
                {
                    ViewNative.View_FetchWebOpenKey(0, null);
                }
            }
            catch (Exception e)
            {
                if (onFinished != null)
                {
                    // On this failure path the key argument is string.Empty, so the callback here
                    // never receives null for it.
                    onFinished.Invoke(BaseUtil.CreateManagedCallbackResult(ViewConstant.ManagedDllName,
                        Convert.ToUInt32(View.ViewSDKMethod.FETCH_WEB_OPEN_KEY), e.Message), string.Empty);
                }
            }
        }


        public static Base.Result View_GetVersion(ref string version, uint size)
        {
            try
            {
                // version is passed by ref so the helper can replace it; the lambda gets a pointer
                // and size from the helper, calls ViewNative.View_GetVersion, and its converted
                // ResultNative becomes this method's result.
                return BaseUtil.NativePtrToManagedStr<Base.Result>(ref version,
                    (nativePtr, innerSize) => ViewNative.View_GetVersion(nativePtr, innerSize).ToExternStruct(), size);
            }
            catch (Exception e)
            {
                // A throw here, in the helper or in the native call, yields a managed-exception
                // result with code 5.
                return BaseUtil.CreateManagedException(
                    ViewConstant.ManagedDllName,
                    Convert.ToUInt32(View.ViewSDKMethod.GET_VERSION),
                    e.Message);
            }
        }
    }
}
