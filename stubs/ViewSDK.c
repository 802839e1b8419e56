/*
 * Stand-in for the native ViewSDK library (ViewConstant.NativeDllName), built as libViewSDK.so.
 * It is not the platform's web view: it renders nothing. A popup counts as shown once it is asked
 * for, and every outcome is queued in BaseSDK's one queue (libBaseSDK.so, the BaseSDK stand-in),
 * to be delivered by Base_RunCallback, so that the managed SDK's own code runs.
 */
#include <stdio.h>

#include "PCSDKStub.h"

#pragma pack(push, 4)
typedef struct
{
    uint32_t popupId;
    uint32_t days;
} PopupDisallowedNative;
#pragma pack(pop)

/* View.ViewSDKMethod */
enum
{
    METHOD_INITIALIZE = 1,
    METHOD_UNINITIALIZE = 2,
    METHOD_GET_VERSION = 5,
    METHOD_AUTO_POPUP = 81,
    METHOD_MANUAL_POPUP = 83,
    METHOD_NEWS_POPUP = 85,
    METHOD_COUPON_POPUP = 87,
    METHOD_SET_POPUP_DISALLOWED = 160,
    METHOD_CLOSE_ALL_POPUPS = 161,
    METHOD_FETCH_WEB_OPEN_KEY = 162
};

/* CaldafenPCPopupDisallowed.popupId: 1 update/coupon web view, 2 notice web view. */
enum
{
    POPUP_UPDATE_COUPON = 1,
    POPUP_NOTICE = 2
};

static bool initialized;
static unsigned keyCounter;

static ResultNative MakeResult(uint32_t methodCode, uint32_t resultCode)
{
    ResultNative result = { u"ViewSDK", methodCode, resultCode };
    return result;
}

ResultNative View_Initialize(void)
{
    if (!StubBase_IsInitialized())
    {
        return MakeResult(METHOD_INITIALIZE, RESULT_BASE_NOT_INITIALIZED);
    }
    if (initialized)
    {
        return MakeResult(METHOD_INITIALIZE, RESULT_ALREADY_INITIALIZED);
    }
    initialized = true;
    return MakeResult(METHOD_INITIALIZE, RESULT_SUCCESS);
}

ResultNative View_UnInitialize(void)
{
    if (!initialized)
    {
        return MakeResult(METHOD_UNINITIALIZE, RESULT_NOT_INITIALIZED);
    }
    initialized = false;
    return MakeResult(METHOD_UNINITIALIZE, RESULT_SUCCESS);
}

/* Shows a popup (the mode makes no difference to the stand-in) and queues the outcome. */
static void Popup(uint32_t methodCode, uint64_t callerIdentifier, bool validParam,
    void (*onFinished)(CallbackResultNative))
{
    uint32_t resultCode = !initialized ? RESULT_NOT_INITIALIZED : validParam ? RESULT_SUCCESS : RESULT_INVALID_PARAM;
    StubQueue_PushResult(onFinished, MakeResult(methodCode, resultCode), callerIdentifier);
}

void View_AutoPopupSharp(uint64_t callerIdentifier, uint32_t mode, void (*onFinished)(CallbackResultNative))
{
    (void)mode;
    Popup(METHOD_AUTO_POPUP, callerIdentifier, true, onFinished);
}

void View_ManualPopupSharp(uint64_t callerIdentifier, const char16_t *resourceKey, uint32_t mode,
    void (*onFinished)(CallbackResultNative))
{
    (void)mode;
    Popup(METHOD_MANUAL_POPUP, callerIdentifier, !StubU16_IsEmpty(resourceKey), onFinished);
}

void View_NewsPopupSharp(uint64_t callerIdentifier, uint32_t mode, void (*onFinished)(CallbackResultNative))
{
    (void)mode;
    Popup(METHOD_NEWS_POPUP, callerIdentifier, true, onFinished);
}

void View_CouponPopupSharp(uint64_t callerIdentifier, uint32_t mode, void (*onFinished)(CallbackResultNative))
{
    (void)mode;
    Popup(METHOD_COUPON_POPUP, callerIdentifier, true, onFinished);
}

void View_SetPopupDisallowedSharp(uint64_t callerIdentifier, const PopupDisallowedNative *popupDisallowed,
    void (*onFinished)(CallbackResultNative))
{
    bool known = popupDisallowed != NULL
        && (popupDisallowed->popupId == POPUP_UPDATE_COUPON || popupDisallowed->popupId == POPUP_NOTICE);
    StubQueue_PushResult(onFinished,
        MakeResult(METHOD_SET_POPUP_DISALLOWED, known ? RESULT_SUCCESS : RESULT_INVALID_PARAM), callerIdentifier);
}

ResultNative View_CloseAllPopups(void)
{
    return MakeResult(METHOD_CLOSE_ALL_POPUPS, initialized ? RESULT_SUCCESS : RESULT_NOT_INITIALIZED);
}

void View_FetchWebOpenKeySharp(uint64_t callerIdentifier, void (*onFinished)(CallbackResultNative, const char16_t *))
{
    char text[32] = "";
    if (initialized)
    {
        snprintf(text, sizeof(text), "web-open-key-%u", ++keyCounter);
    }
    char16_t *key = StubU16_Join(NULL, text);
    CallbackPayload payload = { .text = key };
    StubQueue_Push(CALLBACK_STRING, (void (*)(void))onFinished,
        MakeResult(METHOD_FETCH_WEB_OPEN_KEY, initialized ? RESULT_SUCCESS : RESULT_NOT_INITIALIZED),
        callerIdentifier, payload, key);
}

ResultNative View_GetVersion(char16_t *buffer, uint32_t size)
{
    return MakeResult(METHOD_GET_VERSION,
        StubU16_CopyOut(u"ViewSDK stand-in 1.0.0", buffer, size) ? RESULT_SUCCESS : RESULT_INVALID_PARAM);
}
