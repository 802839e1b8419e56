/*
 * Stand-in for the native BaseSDK library (BaseConstant.NativeDllName), built as libBaseSDK.so.
 * It is not the platform's client: there is no launcher, sign-in server or account behind it. It
 * keeps the state that Base.cs reads in memory, answers with plain values of its own, and queues
 * every callback until Base_RunCallback, so that the managed SDK's own code runs. The launch check
 * stays in force: the stand-in launcher never confirms a launch. The Stub_ exports play the
 * platform's part for the notices it sends by itself (token renewal, play time, shutdown).
 */
#define _POSIX_C_SOURCE 200809L

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#include "PCSDKStub.h"

#pragma pack(push, 4)
typedef struct
{
    const char16_t *environment;
    const char16_t *gameId;
    const char16_t *applicationKey;
} InitializeParamNative;

typedef struct
{
    uint64_t memberNumber;
    const char16_t *nickname;
    uint64_t gameUserId;
    const char16_t *userProfileImageUrl;
} UserNative;

typedef struct
{
    bool isDefault;
    const char16_t *nation;
    const char16_t *regulation;
    const char16_t *timeZone;
    int32_t utcOffset;
    const char16_t *language;
} GdsNative;

typedef struct
{
    bool personVerify;
    bool emailVerify;
    const char16_t *nationality;
    const char16_t *providerCode;
    int32_t accountType;
} SigninNative;

typedef struct
{
    const char16_t *sessionId;
    const char16_t *refSessionId;
    const char16_t *uuid;
    const char16_t *serviceProtocol;
    const char16_t *refSourceType;
} TraceHintNative;

typedef struct
{
    const char16_t *worldId;
    int64_t characterNumber;
} GameProfileNative;
#pragma pack(pop)

/* Base.BaseSDKMethod */
enum
{
    METHOD_INITIALIZE = 0x01,
    METHOD_UNINITIALIZE = 0x02,
    METHOD_GET_VERSION = 0x05,
    METHOD_GET_ACCESS_TOKEN = 0x40,
    METHOD_ACCESS_TOKEN_RENEWED = 0x41,
    METHOD_GET_USER = 0x42,
    METHOD_SET_LANGUAGE = 0x43,
    METHOD_OVER_IMMERSION_NOTIFICATION = 0x44,
    METHOD_SHUTDOWN_NOTIFICATION = 0x45,
    METHOD_GET_TRACE_HINT = 0x47,
    METHOD_SET_GAME_PROFILE = 0x48,
    METHOD_GET_GDS = 0x49,
    METHOD_GET_SIGNIN = 0x4A,
    METHOD_RESTART_APP_IF_NECESSARY_ASYNC = 0x4C,
    METHOD_OPEN_EXTERNAL_URL = 0x4D
};

/* Base.CaldafenLanguage, by value: system (0) reads as English. */
static const char16_t *const LanguageCodes[] =
{
    u"en", u"en", u"ko", u"ja", u"zh-cn", u"zh-tw", u"de", u"fr", u"es", u"pt", u"th"
};

typedef struct
{
    uint64_t callerIdentifier;
    void (*callback)(void);
} Handler;

typedef struct Entry
{
    CallbackKind kind;
    void (*callback)(void);
    CallbackResultNative result;
    CallbackPayload payload;
    char16_t *owned;
    struct Entry *next;
} Entry;

static Entry *queueHead;
static Entry *queueTail;

static bool initialized;
static char16_t *gameId;
static char16_t *accessToken;
static char16_t *sessionId;
static unsigned tokenCounter;
static unsigned sessionCounter;
static int32_t language;
static Handler renewTokenHandler;
static Handler overImmersionHandler;
static Handler shutdownHandler;

static ResultNative MakeResult(uint32_t methodCode, uint32_t resultCode)
{
    ResultNative result = { u"BaseSDK", methodCode, resultCode };
    return result;
}

static size_t U16Length(const char16_t *text)
{
    size_t length = 0;
    while (text[length] != 0)
    {
        length++;
    }
    return length;
}

bool StubU16_IsEmpty(const char16_t *text)
{
    return text == NULL || text[0] == 0;
}

char16_t *StubU16_Join(const char16_t *prefix, const char *suffix)
{
    size_t prefixLength = prefix == NULL ? 0 : U16Length(prefix);
    size_t suffixLength = strlen(suffix);
    char16_t *joined = malloc((prefixLength + suffixLength + 1) * sizeof(char16_t));
    if (prefixLength > 0)
    {
        memcpy(joined, prefix, prefixLength * sizeof(char16_t));
    }
    for (size_t i = 0; i <= suffixLength; i++)
    {
        joined[prefixLength + i] = (unsigned char)suffix[i];
    }
    return joined;
}

bool StubU16_CopyOut(const char16_t *text, char16_t *buffer, uint32_t size)
{
    size_t length = U16Length(text);
    if (buffer == NULL || length >= size)
    {
        if (buffer != NULL && size > 0)
        {
            buffer[0] = 0;
        }
        return false;
    }
    memcpy(buffer, text, (length + 1) * sizeof(char16_t));
    return true;
}

void StubQueue_Push(CallbackKind kind, void (*callback)(void), ResultNative result, uint64_t callerIdentifier,
    CallbackPayload payload, char16_t *owned)
{
    if (callback == NULL)
    {
        free(owned);
        return;
    }

    Entry *entry = calloc(1, sizeof(Entry));
    entry->kind = kind;
    entry->callback = callback;
    entry->result.result = result;
    entry->result.errorMessage = u"";
    entry->result.callerIdentifier = callerIdentifier;
    entry->payload = payload;
    entry->owned = owned;

    if (queueTail == NULL)
    {
        queueHead = entry;
    }
    else
    {
        queueTail->next = entry;
    }
    queueTail = entry;
}

bool StubBase_IsInitialized(void)
{
    return initialized;
}

static void FreeEntry(Entry *entry)
{
    free(entry->owned);
    free(entry);
}

/* Takes the oldest callback off the queue and calls it; false when the queue is empty. */
static bool DeliverNext(void)
{
    Entry *entry = queueHead;
    if (entry == NULL)
    {
        return false;
    }
    queueHead = entry->next;
    if (queueHead == NULL)
    {
        queueTail = NULL;
    }

    CallbackResultNative result = entry->result;
    switch (entry->kind)
    {
    case CALLBACK_RESULT:
        ((void (*)(CallbackResultNative))entry->callback)(result);
        break;
    case CALLBACK_BOOL:
        ((void (*)(CallbackResultNative, bool))entry->callback)(result, entry->payload.flag);
        break;
    case CALLBACK_TOKEN:
        ((void (*)(CallbackResultNative, TokenNative))entry->callback)(result, entry->payload.token);
        break;
    case CALLBACK_OVER_IMMERSION:
        ((void (*)(CallbackResultNative, OverImmersionNative))entry->callback)(result, entry->payload.overImmersion);
        break;
    case CALLBACK_SHUTDOWN:
        ((void (*)(CallbackResultNative, ShutdownNative))entry->callback)(result, entry->payload.shutdown);
        break;
    case CALLBACK_STRING:
        ((void (*)(CallbackResultNative, const char16_t *))entry->callback)(result, entry->payload.text);
        break;
    }
    FreeEntry(entry);
    return true;
}

static uint64_t NowMillisec(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint64_t)now.tv_sec * 1000 + (uint64_t)now.tv_nsec / 1000000;
}

void StubQueue_PushResult(void (*callback)(CallbackResultNative), ResultNative result, uint64_t callerIdentifier)
{
    CallbackPayload none = { 0 };
    StubQueue_Push(CALLBACK_RESULT, (void (*)(void))callback, result, callerIdentifier, none, NULL);
}

static char16_t *MakeAccessToken(void)
{
    char suffix[32];
    snprintf(suffix, sizeof(suffix), "-token-%u", tokenCounter);
    return StubU16_Join(gameId, suffix);
}

/* Writes text to standard output as UTF-8. */
static void PrintUtf8(const char16_t *text)
{
    for (; *text != 0; text++)
    {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        }

        if (c < 0x80)
        {
            putchar((int)c);
        }
        else if (c < 0x800)
        {
            putchar((int)(0xC0 | c >> 6));
            putchar((int)(0x80 | (c & 0x3F)));
        }
        else if (c < 0x10000)
        {
            putchar((int)(0xE0 | c >> 12));
            putchar((int)(0x80 | (c >> 6 & 0x3F)));
            putchar((int)(0x80 | (c & 0x3F)));
        }
        else
        {
            putchar((int)(0xF0 | c >> 18));
            putchar((int)(0x80 | (c >> 12 & 0x3F)));
            putchar((int)(0x80 | (c >> 6 & 0x3F)));
            putchar((int)(0x80 | (c & 0x3F)));
        }
    }
}

/* The stand-in launcher never confirms a launch, so the game is always told to restart through it. */
bool Base_RestartAppIfNecessary(const InitializeParamNative *initParam)
{
    (void)initParam;
    return true;
}

void Base_RestartAppIfNecessaryAsyncSharp(uint64_t callerIdentifier, const InitializeParamNative *initParam,
    uint32_t waitTimeMillisec, void (*onFinished)(CallbackResultNative, bool))
{
    (void)waitTimeMillisec;
    CallbackPayload payload = { .flag = Base_RestartAppIfNecessary(initParam) };
    StubQueue_Push(CALLBACK_BOOL, (void (*)(void))onFinished,
        MakeResult(METHOD_RESTART_APP_IF_NECESSARY_ASYNC, RESULT_SUCCESS), callerIdentifier, payload, NULL);
}

void Base_InitializeSharp(uint64_t callerIdentifier, const InitializeParamNative *initParam,
    void (*onFinished)(CallbackResultNative))
{
    uint32_t resultCode = RESULT_SUCCESS;
    if (initParam == NULL || StubU16_IsEmpty(initParam->environment) || StubU16_IsEmpty(initParam->gameId)
        || StubU16_IsEmpty(initParam->applicationKey))
    {
        resultCode = RESULT_INVALID_PARAM;
    }
    else if (initialized)
    {
        resultCode = RESULT_ALREADY_INITIALIZED;
    }
    else
    {
        char session[48];
        snprintf(session, sizeof(session), "session-%lld-%u", (long long)time(NULL), ++sessionCounter);

        initialized = true;
        gameId = StubU16_Join(initParam->gameId, "");
        tokenCounter = 1;
        accessToken = MakeAccessToken();
        sessionId = StubU16_Join(NULL, session);
        language = 0;
    }
    StubQueue_PushResult(onFinished, MakeResult(METHOD_INITIALIZE, resultCode), callerIdentifier);
}

ResultNative Base_UnInitialize(void)
{
    if (!initialized)
    {
        return MakeResult(METHOD_UNINITIALIZE, RESULT_NOT_INITIALIZED);
    }

    initialized = false;
    free(gameId);
    free(accessToken);
    free(sessionId);
    gameId = accessToken = sessionId = NULL;
    memset(&renewTokenHandler, 0, sizeof(Handler));
    memset(&overImmersionHandler, 0, sizeof(Handler));
    memset(&shutdownHandler, 0, sizeof(Handler));
    while (queueHead != NULL)
    {
        Entry *entry = queueHead;
        queueHead = entry->next;
        FreeEntry(entry);
    }
    queueTail = NULL;
    return MakeResult(METHOD_UNINITIALIZE, RESULT_SUCCESS);
}

void Base_RunCallback(void)
{
    while (DeliverNext())
    {
    }
}

void Base_RunCallbackWithTimeout(uint32_t timeoutMillisec)
{
    uint64_t start = NowMillisec();
    while (NowMillisec() - start < timeoutMillisec && DeliverNext())
    {
    }
}

ResultNative Base_GetAccessToken(char16_t *buffer, uint32_t size)
{
    if (!initialized)
    {
        StubU16_CopyOut(u"", buffer, size);
        return MakeResult(METHOD_GET_ACCESS_TOKEN, RESULT_NOT_INITIALIZED);
    }
    return MakeResult(METHOD_GET_ACCESS_TOKEN,
        StubU16_CopyOut(accessToken, buffer, size) ? RESULT_SUCCESS : RESULT_INVALID_PARAM);
}

/* Keeps (id, callback) as the one handler of its kind; before Initialize it answers NOT_INITIALIZED. */
static void Register(Handler *handler, CallbackKind kind, uint32_t methodCode, uint64_t callerIdentifier,
    void (*callback)(void))
{
    if (!initialized)
    {
        CallbackPayload none = { 0 };
        StubQueue_Push(kind, callback, MakeResult(methodCode, RESULT_NOT_INITIALIZED), callerIdentifier, none, NULL);
        return;
    }
    handler->callerIdentifier = callback == NULL ? 0 : callerIdentifier;
    handler->callback = callback;
}

static void Notify(const Handler *handler, CallbackKind kind, uint32_t methodCode, CallbackPayload payload,
    char16_t *owned)
{
    StubQueue_Push(kind, handler->callback, MakeResult(methodCode, RESULT_SUCCESS), handler->callerIdentifier,
        payload, owned);
}

void Base_AccessTokenRenewedSharp(uint64_t callerIdentifier, void (*onFinished)(CallbackResultNative, TokenNative))
{
    Register(&renewTokenHandler, CALLBACK_TOKEN, METHOD_ACCESS_TOKEN_RENEWED, callerIdentifier,
        (void (*)(void))onFinished);
}

void Base_OverImmersionNotificationSharp(uint64_t callerIdentifier,
    void (*onFinished)(CallbackResultNative, OverImmersionNative))
{
    Register(&overImmersionHandler, CALLBACK_OVER_IMMERSION, METHOD_OVER_IMMERSION_NOTIFICATION, callerIdentifier,
        (void (*)(void))onFinished);
}

void Base_ShutdownNotificationSharp(uint64_t callerIdentifier, void (*onFinished)(CallbackResultNative, ShutdownNative))
{
    Register(&shutdownHandler, CALLBACK_SHUTDOWN, METHOD_SHUTDOWN_NOTIFICATION, callerIdentifier,
        (void (*)(void))onFinished);
}

/* The platform renews the access token: a new token from gameId and a counter, sent to the handler. */
void Stub_RenewAccessToken(int32_t expireIn)
{
    if (!initialized)
    {
        return;
    }
    free(accessToken);
    tokenCounter++;
    accessToken = MakeAccessToken();

    char16_t *copy = StubU16_Join(accessToken, "");
    CallbackPayload payload = { .token = { copy, expireIn } };
    Notify(&renewTokenHandler, CALLBACK_TOKEN, METHOD_ACCESS_TOKEN_RENEWED, payload, copy);
}

/* The platform warns of long play. */
void Stub_NotifyOverImmersion(const char16_t *warningMessage, int32_t elapsedTimeInHours,
    int32_t minExposureTimeInSeconds)
{
    char16_t *copy = StubU16_Join(warningMessage, "");
    CallbackPayload payload = { .overImmersion = { copy, elapsedTimeInHours, minExposureTimeInSeconds } };
    Notify(&overImmersionHandler, CALLBACK_OVER_IMMERSION, METHOD_OVER_IMMERSION_NOTIFICATION, payload, copy);
}

/* The platform announces that it will shut the game down. */
void Stub_NotifyShutdown(int32_t inadvanceTimeInMinutes, const char16_t *shutdownMessage, int32_t exposureTimeInSeconds)
{
    char16_t *copy = StubU16_Join(shutdownMessage, "");
    CallbackPayload payload = { .shutdown = { inadvanceTimeInMinutes, copy, exposureTimeInSeconds } };
    Notify(&shutdownHandler, CALLBACK_SHUTDOWN, METHOD_SHUTDOWN_NOTIFICATION, payload, copy);
}

ResultNative Base_GetUser(UserNative *user)
{
    if (!initialized)
    {
        return MakeResult(METHOD_GET_USER, RESULT_NOT_INITIALIZED);
    }
    UserNative account = { 100001, u"StandInPlayer", 200001, u"" };
    *user = account;
    return MakeResult(METHOD_GET_USER, RESULT_SUCCESS);
}

ResultNative Base_GetGds(GdsNative *gds)
{
    if (!initialized)
    {
        return MakeResult(METHOD_GET_GDS, RESULT_NOT_INITIALIZED);
    }
    GdsNative values = { true, u"US", u"NONE", u"UTC", 0, LanguageCodes[language] };
    *gds = values;
    return MakeResult(METHOD_GET_GDS, RESULT_SUCCESS);
}

ResultNative Base_GetSignin(SigninNative *signin)
{
    if (!initialized)
    {
        return MakeResult(METHOD_GET_SIGNIN, RESULT_NOT_INITIALIZED);
    }
    SigninNative values = { true, true, u"US", u"STAND-IN", 0 };
    *signin = values;
    return MakeResult(METHOD_GET_SIGNIN, RESULT_SUCCESS);
}

ResultNative Base_SetLanguage(int32_t value)
{
    if (!initialized)
    {
        return MakeResult(METHOD_SET_LANGUAGE, RESULT_NOT_INITIALIZED);
    }
    if (value < 0 || value >= (int32_t)(sizeof(LanguageCodes) / sizeof(LanguageCodes[0])))
    {
        return MakeResult(METHOD_SET_LANGUAGE, RESULT_INVALID_PARAM);
    }
    language = value;
    return MakeResult(METHOD_SET_LANGUAGE, RESULT_SUCCESS);
}

ResultNative Base_GetTraceHint(TraceHintNative *traceHint)
{
    if (!initialized)
    {
        return MakeResult(METHOD_GET_TRACE_HINT, RESULT_NOT_INITIALIZED);
    }
    TraceHintNative values = { sessionId, u"", u"00000000-0000-0000-0000-000000000000", u"stand-in", u"" };
    *traceHint = values;
    return MakeResult(METHOD_GET_TRACE_HINT, RESULT_SUCCESS);
}

ResultNative Base_SetGameProfile(const GameProfileNative *gameProfile)
{
    if (!initialized)
    {
        return MakeResult(METHOD_SET_GAME_PROFILE, RESULT_NOT_INITIALIZED);
    }
    return MakeResult(METHOD_SET_GAME_PROFILE,
        gameProfile == NULL || StubU16_IsEmpty(gameProfile->worldId) ? RESULT_INVALID_PARAM : RESULT_SUCCESS);
}

/* The stand-in has no browser: it opens the page by printing its address. */
void Base_OpenExternalUrlSharp(uint64_t callerIdentifier, const char16_t *url, void (*onFinished)(CallbackResultNative))
{
    uint32_t resultCode = !initialized ? RESULT_NOT_INITIALIZED
        : StubU16_IsEmpty(url) ? RESULT_INVALID_PARAM : RESULT_SUCCESS;
    if (resultCode == RESULT_SUCCESS)
    {
        fputs("open external url: ", stdout);
        PrintUtf8(url);
        putchar('\n');
        fflush(stdout);
    }
    StubQueue_PushResult(onFinished, MakeResult(METHOD_OPEN_EXTERNAL_URL, resultCode), callerIdentifier);
}

ResultNative Base_GetVersion(char16_t *buffer, uint32_t size)
{
    return MakeResult(METHOD_GET_VERSION,
        StubU16_CopyOut(u"BaseSDK stand-in 1.0.0", buffer, size) ? RESULT_SUCCESS : RESULT_INVALID_PARAM);
}
