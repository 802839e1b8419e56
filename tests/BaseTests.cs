/*
 * Exercises the Base calls end to end against the native library. Each test initializes through
 * StubPlatform, then makes synchronous calls that return a Result or asynchronous calls whose
 * handlers are only queued. It drains that queue with Base_RunCallback or
 * Base_RunCallbackWithTimeout and checks what arrived. Platform events such as token renewals and
 * notices are raised with the Stub_ exports and reach whichever handler was registered last for
 * that kind. xUnit builds a fresh instance per test and calls Dispose after it, so the
 * process-wide state is reset before the next test.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Caldafen.PCSDK;
using Xunit;

/// <summary>
/// The Base jobs through Base's public calls and the BaseSDK stand-in. Each test leaves the SDK
/// uninitialized.
/// </summary>
public class BaseTests : IDisposable
{
    /// <summary>
    /// The enum values are cast once so the asserts compare plain numbers with resultCode.
    /// </summary>
    private const uint Success = (uint)Base.BaseSDKResultCode.SUCCESS;
    private const uint InvalidParam = (uint)Base.BaseSDKResultCode.INVALID_PARAM;
    private const uint NotInitialized = (uint)Base.BaseSDKResultCode.NOT_INITIALIZED;

    /// <summary>
    /// Runs after every test. Its Result is ignored, so a test that already uninitialized, or never
    /// initialized, still ends with the SDK uninitialized.
    /// </summary>
    public void Dispose()
    {
        Base.Base_UnInitialize();
    }

    #region Jobs
    [Fact]
    public void LaunchCheckAsksForRestartThroughLauncher()
    {
        // The synchronous check needs no Initialize, and with the test's parameters it answers
        // true.
        Assert.True(Base.Base_RestartAppIfNecessary(StubPlatform.InitParam()));

        Base.CallbackResult? outcome = null;
        bool restart = false;
        // The handler gets both the CallbackResult and the restart flag, but only once
        // Base_RunCallback pumps the queue.
        Base.Base_RestartAppIfNecessaryAsync(StubPlatform.InitParam(), 1000, (result, restartAppIfNecessary) =>
        {
            outcome = result;
            restart = restartAppIfNecessary;
        });
        Base.Base_RunCallback();

        // outcome.Value throws if the handler never ran, so this also checks that the pump
        // delivered it.
        Assert.Equal(Success, outcome.Value.result.resultCode);
        Assert.Equal((uint)Base.BaseSDKMethod.RESTART_APP_IF_NECESSARY_ASYNC, outcome.Value.result.methodCode);
        Assert.True(restart);
    }

    [Fact]
    public void InitializeReportsSuccessThroughCallback()
    {
        Base.CallbackResult outcome = StubPlatform.Initialize();

        Assert.True(outcome.result.IsSuccessful());
        // sdkName names the reporting SDK; the View tests expect ViewSDK in the same field.
        Assert.Equal("BaseSDK", outcome.result.sdkName);
        Assert.Equal((uint)Base.BaseSDKMethod.INITIALIZE, outcome.result.methodCode);
    }

    [Fact]
    public void UnInitializeForgetsStateAndPendingCallbacks()
    {
        StubPlatform.Initialize();
        bool called = false;
        // The url call queues a callback that is still pending when UnInitialize runs.
        Base.Base_OpenExternalUrl("https://example.invalid/", result => called = true);

        Base.Result result = Base.Base_UnInitialize();
        Base.Base_RunCallback();

        Assert.Equal(Success, result.resultCode);
        Assert.Equal((uint)Base.BaseSDKMethod.UNINITIALIZE, result.methodCode);
        // UnInitialize dropped the queued url callback, so the pump above had nothing to deliver.
        Assert.False(called);
        Base.CaldafenPCUser user = default;
        // The SDK state is gone too: a getter now answers NotInitialized.
        Assert.Equal(NotInitialized, Base.Base_GetUser(ref user).resultCode);
    }

    [Fact]
    public void RunCallbackDeliversEveryQueuedCallbackInOrder()
    {
        List<string> order = new List<string>();
        // Initialize is not pumped here, so its callback sits in the queue ahead of the url
        // call's.
        Base.Base_Initialize(StubPlatform.InitParam(), result => order.Add("initialize"));
        Base.Base_OpenExternalUrl("https://example.invalid/", result => order.Add("url"));

        // One pump delivers both in queue order. The capture keeps the native print of the opened
        // page out of the test output.
        StubPlatform.CaptureNativeOutput(Base.Base_RunCallback);

        Assert.Equal(new[] { "initialize", "url" }, order);
    }

    [Fact]
    public void RunCallbackWithTimeoutStopsOnceTimeHasPassed()
    {
        List<string> order = new List<string>();
        Base.Base_Initialize(StubPlatform.InitParam(), result =>
        {
            order.Add("initialize");
            // The sleep makes this first callback outlast the 100 ms budget below.
            Thread.Sleep(300);
        });
        Base.Base_OpenExternalUrl("", result => order.Add("url"));

        // The budget is checked between callbacks, not during one. The first callback runs to its
        // end (about 300 ms), then the budget is spent and the url callback stays queued.
        Base.Base_RunCallbackWithTimeout(100);
        Assert.Equal(new[] { "initialize" }, order);

        // A larger budget drains what was left; the callback already delivered is not run again.
        Base.Base_RunCallbackWithTimeout(1000);
        Assert.Equal(new[] { "initialize", "url" }, order);
    }

    [Fact]
    public void GetAccessTokenCopiesTokenMadeFromGameId()
    {
        StubPlatform.Initialize(StubPlatform.InitParam("GAME42"));
        string token = null;

        Base.Result result = Base.Base_GetAccessToken(ref token, 64);

        Assert.Equal(Success, result.resultCode);
        // The first token after Initialize is the game id followed by -token-1, so GAME42 gives
        // GAME42-token-1.
        Assert.Equal("GAME42-token-1", token);
    }

    [Fact]
    public void RenewedTokenReachesTheLatestRegisteredHandler()
    {
        StubPlatform.Initialize();
        List<Base.CaldafenPCToken> first = new List<Base.CaldafenPCToken>();
        List<Base.CaldafenPCToken> second = new List<Base.CaldafenPCToken>();

        Base.Base_AccessTokenRenewed((result, token) => first.Add(token));
        // Each renewal advances the token's counter. Initialize made token-1, so this renewal
        // makes token-2 with expireIn 7200.
        StubPlatform.Stub_RenewAccessToken(7200);
        Base.Base_RunCallback();
        // Base_GetRenewToken registers for the same event and replaces the handler from
        // Base_AccessTokenRenewed. The 1800 renewal (token-3) therefore reaches only second, and
        // first keeps exactly one entry.
        Base.Base_GetRenewToken((result, token) => second.Add(token));
        StubPlatform.Stub_RenewAccessToken(1800);
        Base.Base_RunCallback();

        Assert.Equal("GAME01-token-2", Assert.Single(first).accessToken);
        Assert.Equal(7200, first[0].expireIn);
        Assert.Equal("GAME01-token-3", Assert.Single(second).accessToken);
        // The renewal also changes what Base_GetAccessToken returns.
        string current = null;
        Base.Base_GetAccessToken(ref current, 64);
        Assert.Equal("GAME01-token-3", current);
    }

    [Fact]
    public void GetUserFillsTheSignedInAccount()
    {
        StubPlatform.Initialize();
        Base.CaldafenPCUser user = default;

        Base.Result result = Base.Base_GetUser(ref user);

        Assert.Equal(Success, result.resultCode);
        Assert.Equal("StandInPlayer", user.nickname);
        // memberNumber is only checked to be set, not to have a fixed value.
        Assert.NotEqual(0UL, user.memberNumber);
    }

    [Fact]
    public void GetGdsFillsRegionWithEnglishBeforeAnyLanguage()
    {
        StubPlatform.Initialize();
        Base.CaldafenPCGds gds = default;

        Base.Result result = Base.Base_GetGds(ref gds);

        Assert.Equal(Success, result.resultCode);
        Assert.Equal("US", gds.nation);
        Assert.Equal("UTC", gds.timeZone);
        // With no Base_SetLanguage call yet, language reads en.
        Assert.Equal("en", gds.language);
    }

    [Fact]
    public void GetSigninFillsVerification()
    {
        StubPlatform.Initialize();
        Base.CaldafenPCSignin signin = default;

        Base.Result result = Base.Base_GetSignin(ref signin);

        Assert.Equal(Success, result.resultCode);
        Assert.True(signin.personVerify);
        Assert.True(signin.emailVerify);
        Assert.Equal("US", signin.nationality);
        Assert.Equal("STAND-IN", signin.providerCode);
    }

    [Fact]
    public void SetLanguageChangesGdsLanguage()
    {
        StubPlatform.Initialize();
        Base.CaldafenPCGds gds = default;

        Assert.Equal(Success, Base.Base_SetLanguage(Base.CaldafenLanguage.zh_tw).resultCode);
        Base.Base_GetGds(ref gds);
        Assert.Equal("zh-tw", gds.language);

        // Setting system returns the language to en, the same value seen before any call.
        Base.Base_SetLanguage(Base.CaldafenLanguage.system);
        Base.Base_GetGds(ref gds);
        Assert.Equal("en", gds.language);
    }

    [Fact]
    public void OverImmersionNoticeReachesTheLatestRegisteredHandler()
    {
        StubPlatform.Initialize();
        List<Base.CaldafenPCOverImmersion> first = new List<Base.CaldafenPCOverImmersion>();
        List<Base.CaldafenPCOverImmersion> second = new List<Base.CaldafenPCOverImmersion>();

        Base.Base_OverImmersionNotification((result, notice) => first.Add(notice));
        StubPlatform.Stub_NotifyOverImmersion("take a break", 2, 10);
        Base.Base_RunCallback();
        // Base_GetOverImmersion replaces the handler from Base_OverImmersionNotification. The
        // second notice therefore goes only to second, and first keeps just the first notice.
        Base.Base_GetOverImmersion((result, notice) => second.Add(notice));
        StubPlatform.Stub_NotifyOverImmersion("three hours", 3, 15);
        Base.Base_RunCallback();

        Base.CaldafenPCOverImmersion firstNotice = Assert.Single(first);
        Assert.Equal("take a break", firstNotice.warningMessage);
        Assert.Equal(2, firstNotice.elapsedTimeInHours);
        Assert.Equal(10, firstNotice.minExposureTimeInSeconds);
        Assert.Equal(3, Assert.Single(second).elapsedTimeInHours);
    }

    [Fact]
    public void ShutdownNoticeReachesTheLatestRegisteredHandler()
    {
        StubPlatform.Initialize();
        List<Base.CaldafenPCShutdown> first = new List<Base.CaldafenPCShutdown>();
        List<Base.CaldafenPCShutdown> second = new List<Base.CaldafenPCShutdown>();

        Base.Base_ShutdownNotification((result, notice) => first.Add(notice));
        StubPlatform.Stub_NotifyShutdown(5, "closing soon", 30);
        Base.Base_RunCallback();
        // As with over-immersion notices, this registration replaces the earlier handler, so only
        // second sees the closing now notice.
        Base.Base_GetShutdown((result, notice) => second.Add(notice));
        StubPlatform.Stub_NotifyShutdown(1, "closing now", 60);
        Base.Base_RunCallback();

        Base.CaldafenPCShutdown firstNotice = Assert.Single(first);
        Assert.Equal(5, firstNotice.inadvanceTimeInMinutes);
        Assert.Equal("closing soon", firstNotice.shutdownMessage);
        Assert.Equal(30, firstNotice.exposureTimeInSeconds);
        Assert.Equal("closing now", Assert.Single(second).shutdownMessage);
    }

    [Fact]
    public void GetTraceHintCarriesANewSessionIdForEachInitialize()
    {
        StubPlatform.Initialize();
        Base.CaldafenPCTraceHint first = default;
        Assert.Equal(Success, Base.Base_GetTraceHint(ref first).resultCode);
        Base.Base_UnInitialize();
        StubPlatform.Initialize();
        Base.CaldafenPCTraceHint second = default;
        Base.Base_GetTraceHint(ref second);

        Assert.NotEqual("", first.sessionId);
        // A fresh Initialize after UnInitialize starts a new session, so the two ids differ. The
        // first id is also checked to be non-empty, so the difference is not between two unset
        // values.
        Assert.NotEqual(first.sessionId, second.sessionId);
    }

    [Fact]
    public void SetGameProfileAcceptsAWorld()
    {
        StubPlatform.Initialize();

        // A non-empty worldId is accepted; InvalidValuesAreRejected shows that an empty one is
        // not.
        Base.Result result = Base.Base_SetGameProfile(new Base.CaldafenPCGameProfile { worldId = "world-1", characterNumber = 7 });

        Assert.Equal(Success, result.resultCode);
        Assert.Equal((uint)Base.BaseSDKMethod.SET_GAME_PROFILE, result.methodCode);
    }

    [Fact]
    public void OpenExternalUrlOpensThePageWithOrWithoutCallback()
    {
        StubPlatform.Initialize();
        Base.CallbackResult? outcome = null;

        string printed = StubPlatform.CaptureNativeOutput(() =>
        {
            Base.Base_OpenExternalUrl("https://example.invalid/news", result => outcome = result);
            // A null callback is allowed, and the page is still opened and printed.
            Base.Base_OpenExternalUrl("https://example.invalid/guide", null);
            Base.Base_RunCallback();
        });

        Assert.Equal(Success, outcome.Value.result.resultCode);
        // Each open prints one line ending in a newline to the process's standard output, which
        // CaptureNativeOutput redirects into the returned string.
        Assert.Contains("open external url: https://example.invalid/news\n", printed);
        Assert.Contains("open external url: https://example.invalid/guide\n", printed);
    }

    [Fact]
    public void GetVersionAnswersWithoutInitialize()
    {
        string version = null;

        // Runs with the SDK uninitialized, since Dispose reset it and nothing here initializes.
        Base.Result result = Base.Base_GetVersion(ref version, 64);

        Assert.Equal(Success, result.resultCode);
        Assert.Equal("BaseSDK stand-in 1.0.0", version);
    }
    #endregion

    #region Rules
    [Fact]
    public void CallbacksArriveOnlyFromRunCallbackOnceEachAtTheirCaller()
    {
        StubPlatform.Initialize();
        List<Base.CallbackResult> valid = new List<Base.CallbackResult>();
        List<Base.CallbackResult> empty = new List<Base.CallbackResult>();

        // Neither handler runs during the calls themselves, even on the same thread; both are only
        // queued.
        StubPlatform.CaptureNativeOutput(() =>
        {
            Base.Base_OpenExternalUrl("https://example.invalid/", result => valid.Add(result));
            Base.Base_OpenExternalUrl("", result => empty.Add(result));
        });
        Assert.Empty(valid);
        Assert.Empty(empty);
        // Two pumps in a row. The second must find nothing left, which Assert.Single checks below.
        Base.Base_RunCallback();
        Base.Base_RunCallback();

        Assert.Equal(Success, Assert.Single(valid).result.resultCode);
        // An empty url is rejected through the callback with InvalidParam, not by the call itself.
        Assert.Equal(InvalidParam, Assert.Single(empty).result.resultCode);
        // Each call gets its own callerIdentifier, which tells the two deliveries apart.
        Assert.NotEqual(valid[0].callerIdentifier, empty[0].callerIdentifier);
    }

    [Fact]
    public void NoticeHandlerFiresOnEveryNoticeUntilUnInitialize()
    {
        StubPlatform.Initialize();
        int notices = 0;
        // A notice handler is not one-shot: it stays registered and fires for each notice.
        Base.Base_ShutdownNotification((result, notice) => notices++);

        StubPlatform.Stub_NotifyShutdown(5, "first", 30);
        StubPlatform.Stub_NotifyShutdown(1, "second", 30);
        // Two notices raised before one pump give two calls.
        Base.Base_RunCallback();
        Assert.Equal(2, notices);

        // UnInitialize forgets the handler. After a new Initialize with no new registration, the
        // third notice reaches nobody and the count stays at 2.
        Base.Base_UnInitialize();
        StubPlatform.Initialize();
        StubPlatform.Stub_NotifyShutdown(1, "after", 30);
        Base.Base_RunCallback();
        Assert.Equal(2, notices);
    }

    [Fact]
    public void NoticeHandlersRegisteredOnSeveralThreadsAtOnceAllStayRegistered()
    {
        StubPlatform.Initialize();
        int calls = 0;
        Action[] registrations =
        {
            () => Base.Base_AccessTokenRenewed((result, token) => Interlocked.Increment(ref calls)),
            () => Base.Base_OverImmersionNotification((result, notice) => Interlocked.Increment(ref calls)),
            () => Base.Base_ShutdownNotification((result, notice) => Interlocked.Increment(ref calls))
        };
        List<Thread> threads = new List<Thread>();
        // The barrier releases all three threads together, so the 20000 registrations per kind
        // overlap in time.
        Barrier start = new Barrier(registrations.Length);
        foreach (Action register in registrations)
        {
            threads.Add(new Thread(() =>
            {
                start.SignalAndWait();
                for (int i = 0; i < 20000; i++)
                {
                    register();
                }
            }));
        }

        threads.ForEach(thread => thread.Start());
        threads.ForEach(thread => thread.Join());
        // No handler has run yet, since nothing pumps the queue during registration.
        Assert.Equal(0, calls);
        StubPlatform.Stub_RenewAccessToken(7200);
        StubPlatform.Stub_NotifyOverImmersion("take a break", 2, 10);
        StubPlatform.Stub_NotifyShutdown(5, "closing soon", 30);
        Base.Base_RunCallback();
        // The count must be exactly 3, one per notice kind. A lost registration would make it
        // fewer. Registrations that stacked handlers or queued callbacks of their own would make
        // it more.
        Assert.Equal(3, calls);
    }

    [Fact]
    public void CallbacksSurviveAGarbageCollectionBeforeRunCallback()
    {
        Base.CallbackResult? initialized = null;
        int notices = 0;
        // The test keeps no reference to either lambda, so the collections below check what Base
        // keeps alive. A pending callback must last until it is delivered, and a notice handler
        // must last while it stays registered.
        Base.Base_Initialize(StubPlatform.InitParam(), result => initialized = result);
        Base.Base_ShutdownNotification((result, notice) => notices++);

        // A collection before the first pump, for the pending Initialize callback.
        StubPlatform.CollectGarbage();
        Base.Base_RunCallback();
        StubPlatform.Stub_NotifyShutdown(5, "closing soon", 30);
        // Another collection between a queued notice and its pump, for the registered notice
        // handler.
        StubPlatform.CollectGarbage();
        Base.Base_RunCallback();

        Assert.Equal(Success, initialized.Value.result.resultCode);
        Assert.Equal(1, notices);
    }

    [Fact]
    public void InitializeRejectsMissingParametersAndASecondCall()
    {
        // Each bad parameter set differs from a good one in one field: an empty applicationKey or
        // a null gameId.
        Base.CaldafenPCInitializeParam noKey = StubPlatform.InitParam();
        noKey.applicationKey = "";
        Base.CaldafenPCInitializeParam noGame = StubPlatform.InitParam();
        noGame.gameId = null;

        Assert.Equal(InvalidParam, StubPlatform.Initialize(noKey).result.resultCode);
        Assert.Equal(InvalidParam, StubPlatform.Initialize(noGame).result.resultCode);
        Assert.Equal(Success, StubPlatform.Initialize().result.resultCode);
        // The failed attempts leave the SDK uninitialized, so the good call succeeds; a second
        // good call then gets ALREADY_INITIALIZED.
        Assert.Equal((uint)Base.BaseSDKResultCode.ALREADY_INITIALIZED, StubPlatform.Initialize().result.resultCode);
    }

    [Fact]
    public void CallsBeforeInitializeAnswerNotInitialized()
    {
        Base.CaldafenPCUser user = default;
        Base.CaldafenPCTraceHint traceHint = default;
        string token = null;
        Base.CallbackResult? url = null;
        Base.CallbackResult? renewal = null;

        Assert.Equal(NotInitialized, Base.Base_GetUser(ref user).resultCode);
        Assert.Equal(NotInitialized, Base.Base_GetTraceHint(ref traceHint).resultCode);
        Assert.Equal(NotInitialized, Base.Base_GetAccessToken(ref token, 64).resultCode);
        // On failure the output string is set to empty, not left null.
        Assert.Equal("", token);
        Assert.Equal(NotInitialized, Base.Base_SetLanguage(Base.CaldafenLanguage.ko).resultCode);
        Assert.Equal(NotInitialized, Base.Base_UnInitialize().resultCode);
        // Asynchronous calls and handler registrations still answer, with NotInitialized through
        // the queue, so a handler registered too early is told why.
        Base.Base_OpenExternalUrl("https://example.invalid/", result => url = result);
        Base.Base_AccessTokenRenewed((result, renewed) => renewal = result);
        Base.Base_RunCallback();

        Assert.Equal(NotInitialized, url.Value.result.resultCode);
        Assert.Equal(NotInitialized, renewal.Value.result.resultCode);
    }

    [Fact]
    public void InvalidValuesAreRejected()
    {
        StubPlatform.Initialize();

        // Language values cast from 11 and -1 are rejected, as is a profile whose worldId is
        // empty.
        Assert.Equal(InvalidParam, Base.Base_SetLanguage((Base.CaldafenLanguage)11).resultCode);
        Assert.Equal(InvalidParam, Base.Base_SetLanguage((Base.CaldafenLanguage)(-1)).resultCode);
        Assert.Equal(InvalidParam, Base.Base_SetGameProfile(new Base.CaldafenPCGameProfile { worldId = "" }).resultCode);
    }

    [Fact]
    public void TooSmallBufferGivesInvalidParamAndAnEmptyString()
    {
        StubPlatform.Initialize();
        string token = "unchanged";
        string version = "unchanged";

        // The token GAME01-token-1 has 14 characters, and a size of 14 is refused. The size must
        // exceed the length by at least one, as the 15 below shows.
        Assert.Equal(InvalidParam, Base.Base_GetAccessToken(ref token, 14).resultCode);
        Assert.Equal(InvalidParam, Base.Base_GetVersion(ref version, 4).resultCode);

        // A refused call clears the string, even though it held a value before.
        Assert.Equal("", token);
        Assert.Equal("", version);
        // The failed reads did not advance the token, which is still token-1.
        Assert.Equal(Success, Base.Base_GetAccessToken(ref token, 15).resultCode);
        Assert.Equal("GAME01-token-1", token);
    }
    #endregion
}
