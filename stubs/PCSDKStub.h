/*
 * Shared by the stand-ins for the native BaseSDK and ViewSDK libraries (BaseSDK.c, ViewSDK.c).
 * These are not the platform's libraries: they let the managed SDK's own code run on a machine
 * that has no launcher, account or web view. The structs follow BaseNative.cs and ViewNative.cs
 * field for field (Pack = 4, UTF-16 strings); everything is cdecl.
 */
#ifndef PCSDK_STUB_H
#define PCSDK_STUB_H

#include <stdbool.h>
#include <stdint.h>
#include <uchar.h>

#pragma pack(push, 4)
typedef struct
{
    const char16_t *sdkName;
    uint32_t methodCode;
    uint32_t resultCode;
} ResultNative;

typedef struct
{
    ResultNative result;
    const char16_t *errorMessage;
    int32_t externalError;
    uint64_t callerIdentifier;
} CallbackResultNative;

typedef struct
{
    const char16_t *accessToken;
    int32_t expireIn;
} TokenNative;

typedef struct
{
    const char16_t *warningMessage;
    int32_t elapsedTimeInHours;
    int32_t minExposureTimeInSeconds;
} OverImmersionNative;

typedef struct
{
    int32_t inadvanceTimeInMinutes;
    const char16_t *shutdownMessage;
    int32_t exposureTimeInSeconds;
} ShutdownNative;
#pragma pack(pop)

/* The result codes that the stand-ins answer; BaseSDK and ViewSDK share these values. */
enum
{
    RESULT_SUCCESS = 0x00,
    RESULT_INVALID_PARAM = 0x05,
    RESULT_BASE_NOT_INITIALIZED = 0x10,
    RESULT_NOT_INITIALIZED = 0x11,
    RESULT_ALREADY_INITIALIZED = 0x12
};

/* The form of the callback a queued entry is delivered through. */
typedef enum
{
    CALLBACK_RESULT,        /* (CallbackResultNative) */
    CALLBACK_BOOL,          /* (CallbackResultNative, bool) */
    CALLBACK_TOKEN,         /* (CallbackResultNative, TokenNative) */
    CALLBACK_OVER_IMMERSION,/* (CallbackResultNative, OverImmersionNative) */
    CALLBACK_SHUTDOWN,      /* (CallbackResultNative, ShutdownNative) */
    CALLBACK_STRING         /* (CallbackResultNative, const char16_t *) */
} CallbackKind;

typedef union
{
    bool flag;
    TokenNative token;
    OverImmersionNative overImmersion;
    ShutdownNative shutdown;
    const char16_t *text;
} CallbackPayload;

/*
 * Exported by BaseSDK for ViewSDK. StubQueue_Push queues a callback for Base_RunCallback; it takes
 * ownership of owned (may be NULL), the string the payload points at, and frees it once the
 * callback has returned. Nothing is queued for a NULL callback.
 */
void StubQueue_Push(CallbackKind kind, void (*callback)(void), ResultNative result, uint64_t callerIdentifier,
    CallbackPayload payload, char16_t *owned);
/* Queues a callback of the form (CallbackResultNative). */
void StubQueue_PushResult(void (*callback)(CallbackResultNative), ResultNative result, uint64_t callerIdentifier);
bool StubBase_IsInitialized(void);

/* UTF-16 helpers, exported by BaseSDK. */
bool StubU16_IsEmpty(const char16_t *text);
/* A new UTF-16 string: prefix (may be NULL) followed by the ASCII suffix; free it with free(). */
char16_t *StubU16_Join(const char16_t *prefix, const char *suffix);
/* Copies text with its terminator into buffer of size characters; else writes "" and fails. */
bool StubU16_CopyOut(const char16_t *text, char16_t *buffer, uint32_t size);

#endif
