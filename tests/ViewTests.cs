/*
 * Drives the View calls against the native libraries, with Base initialized first because
 * View_Initialize requires it. Synchronous View calls return a Base.Result. Popups, popup settings
 * and web-open keys deliver their outcome through callbacks that only Base_RunCallback pumps. The
 * helpers therefore queue a request, pump once and return what arrived. Dispose uninitializes View
 * before Base after every test.
 */
using System;
using System.Collections.Generic;
using Caldafen.PCSDK;
using Xunit;

/// <summary>
/// The View jobs through View's public calls and both stand-ins. Each test leaves View and Base
/// uninitialized.
/// </summary>
public class ViewTests : IDisposable
{
    private const uint Success = (uint)View.ViewSDKSDKResultCode.SUCCESS;
    private const uint InvalidParam = (uint)View.ViewSDKSDKResultCode.INVALID_PARAM;
    private const uint NotInitialized = (uint)View.ViewSDKSDKResultCode.NOT_INITIALIZED;

    public void Dispose()
    {
        View.View_UnInitialize();
        Base.Base_UnInitialize();
    }

    /// <summary>
    /// Brings up Base through StubPlatform, then View, asserting View's result so that a setup
    /// failure shows here rather than later.
    /// </summary>
    private static void InitializeBoth()
    {
        StubPlatform.Initialize();
        Assert.Equal(Success, View.View_Initialize().resultCode);
    }

    /// <summary>
    /// Asks for the popup that method names and pumps the callbacks; returns what the callback got.
    /// </summary>
    private static Base.CallbackResult Popup(View.ViewSDKMethod method, string resourceKey = "resource-key")
    {
        Base.CallbackResult? outcome = null;
        View.OnPopupFinished onFinished = result => outcome = result;
        // Only the four popup methods are handled. Any other leaves outcome null, and
        // outcome.Value then throws InvalidOperationException.
        switch (method)
        {
            case View.ViewSDKMethod.AUTO_POPUP:
                View.View_AutoPopup(Base.WebViewMode.INTERNAL, onFinished);
                break;
            case View.ViewSDKMethod.MANUAL_POPUP:
                // The manual popup is the only one taking a resource key, and it is asked for in
                // EXTERNAL mode; the others use INTERNAL.
                View.View_ManualPopup(resourceKey, Base.WebViewMode.EXTERNAL, onFinished);
                break;
            case View.ViewSDKMethod.NEWS_POPUP:
                View.View_NewsPopup(Base.WebViewMode.INTERNAL, onFinished);
                break;
            case View.ViewSDKMethod.COUPON_POPUP:
                View.View_CouponPopup(Base.WebViewMode.INTERNAL, onFinished);
                break;
        }
        // View's callbacks travel through Base's queue, so Base's pump delivers them.
        Base.Base_RunCallback();
        return outcome.Value;
    }

    private static Base.CallbackResult SetPopupDisallowed(uint popupId)
    {
        Base.CallbackResult? outcome = null;
        // days is fixed at 1 and only popupId varies. The tests accept ids 1 and 2 and expect 0
        // and 3 to be refused.
        View.View_SetPopupDisallowed(new View.CaldafenPCPopupDisallowed { popupId = popupId, days = 1 }, result => outcome = result);
        Base.Base_RunCallback();
        return outcome.Value;
    }

    private static List<(Base.CallbackResult result, string key)> FetchWebOpenKeys(int count)
    {
        List<(Base.CallbackResult, string)> keys = new List<(Base.CallbackResult, string)>();
        // All requests are queued first and delivered by a single pump, so the list's order is the
        // delivery order.
        for (int i = 0; i < count; i++)
        {
            View.View_FetchWebOpenKey((result, key) => keys.Add((result, key)));
        }
        Base.Base_RunCallback();
        return keys;
    }

    #region Jobs
    [Fact]
    public void InitializeAndUnInitialize()
    {
        StubPlatform.Initialize();

        // Both calls are synchronous and return their Result at once, with no pump needed.
        Base.Result initialized = View.View_Initialize();
        Base.Result uninitialized = View.View_UnInitialize();

        Assert.Equal(Success, initialized.resultCode);
        Assert.Equal("ViewSDK", initialized.sdkName);
        Assert.Equal((uint)View.ViewSDKMethod.INITIALIZE, initialized.methodCode);
        Assert.Equal(Success, uninitialized.resultCode);
        Assert.Equal((uint)View.ViewSDKMethod.UNINITIALIZE, uninitialized.methodCode);
    }

    [Theory]
    [InlineData(View.ViewSDKMethod.AUTO_POPUP)]
    [InlineData(View.ViewSDKMethod.MANUAL_POPUP)]
    [InlineData(View.ViewSDKMethod.NEWS_POPUP)]
    [InlineData(View.ViewSDKMethod.COUPON_POPUP)]
    public void PopupIsShownAndReportedThroughRunCallback(View.ViewSDKMethod method)
    {
        InitializeBoth();

        Base.CallbackResult outcome = Popup(method);

        Assert.Equal(Success, outcome.result.resultCode);
        Assert.Equal("ViewSDK", outcome.result.sdkName);
        // methodCode carries the ViewSDKMethod value of the popup asked for, so the theory checks
        // that each popup reports its own method.
        Assert.Equal((uint)method, outcome.result.methodCode);
    }

    [Fact]
    public void SetPopupDisallowedAcceptsADocumentedPopup()
    {
        InitializeBoth();

        Base.CallbackResult outcome = SetPopupDisallowed(2);

        Assert.Equal(Success, outcome.result.resultCode);
        Assert.Equal((uint)View.ViewSDKMethod.SET_POPUP_DISALLOWED, outcome.result.methodCode);
    }

    [Fact]
    public void CloseAllPopups()
    {
        InitializeBoth();
        // A popup is opened first so there is something to close.
        Popup(View.ViewSDKMethod.NEWS_POPUP);

        Base.Result result = View.View_CloseAllPopups();

        Assert.Equal(Success, result.resultCode);
        Assert.Equal((uint)View.ViewSDKMethod.CLOSE_ALL_POPUPS, result.methodCode);
    }

    [Fact]
    public void FetchWebOpenKeyGivesANewKeyEachCall()
    {
        InitializeBoth();

        List<(Base.CallbackResult result, string key)> keys = FetchWebOpenKeys(2);

        Assert.Equal(2, keys.Count);
        Assert.All(keys, k => Assert.Equal(Success, k.result.result.resultCode));
        // Keys must be non-empty and must differ between the two requests.
        Assert.NotEqual("", keys[0].key);
        Assert.NotEqual(keys[0].key, keys[1].key);
    }

    [Fact]
    public void GetVersionAnswersWithoutInitialize()
    {
        string version = null;

        // Runs with View and Base both uninitialized.
        Base.Result result = View.View_GetVersion(ref version, 64);

        Assert.Equal(Success, result.resultCode);
        Assert.Equal("ViewSDK stand-in 1.0.0", version);
    }
    #endregion

    #region Error paths
    [Fact]
    public void InitializeNeedsBaseAndOnlyOnce()
    {
        // Without Base, View_Initialize answers BASE_NOT_INITIALIZED rather than plain
        // NotInitialized, and UnInitialize answers NotInitialized.
        Assert.Equal((uint)View.ViewSDKSDKResultCode.BASE_NOT_INITIALIZED, View.View_Initialize().resultCode);
        Assert.Equal(NotInitialized, View.View_UnInitialize().resultCode);

        InitializeBoth();
        Assert.Equal((uint)View.ViewSDKSDKResultCode.ALREADY_INITIALIZED, View.View_Initialize().resultCode);
    }

    [Fact]
    public void CallsBeforeViewInitializeAnswerNotInitialized()
    {
        // Base is up but View is not. Popups and key fetches still deliver NotInitialized through
        // their callbacks, and the fetched key is empty.
        StubPlatform.Initialize();

        foreach (View.ViewSDKMethod method in new[] { View.ViewSDKMethod.AUTO_POPUP, View.ViewSDKMethod.MANUAL_POPUP,
            View.ViewSDKMethod.NEWS_POPUP, View.ViewSDKMethod.COUPON_POPUP })
        {
            Assert.Equal(NotInitialized, Popup(method).result.resultCode);
        }
        // CloseAllPopups answers synchronously, without a pump.
        Assert.Equal(NotInitialized, View.View_CloseAllPopups().resultCode);
        (Base.CallbackResult result, string key) fetched = Assert.Single(FetchWebOpenKeys(1));
        Assert.Equal(NotInitialized, fetched.result.result.resultCode);
        Assert.Equal("", fetched.key);
    }

    [Fact]
    public void PopupCallbackSurvivesAGarbageCollectionBeforeRunCallback()
    {
        InitializeBoth();
        Base.CallbackResult? outcome = null;

        // The test keeps no reference to the lambda, so the collection checks that the pending
        // callback is kept alive until the pump.
        View.View_NewsPopup(Base.WebViewMode.INTERNAL, result => outcome = result);
        StubPlatform.CollectGarbage();
        Base.Base_RunCallback();

        Assert.Equal(Success, outcome.Value.result.resultCode);
    }

    [Fact]
    public void InvalidParametersAreRejected()
    {
        InitializeBoth();

        // An empty or a null resource key is rejected through the callback.
        Assert.Equal(InvalidParam, Popup(View.ViewSDKMethod.MANUAL_POPUP, "").result.resultCode);
        Assert.Equal(InvalidParam, Popup(View.ViewSDKMethod.MANUAL_POPUP, null).result.resultCode);
        // Popup ids outside 1 and 2 are refused, while 1 is accepted.
        Assert.Equal(InvalidParam, SetPopupDisallowed(0).result.resultCode);
        Assert.Equal(InvalidParam, SetPopupDisallowed(3).result.resultCode);
        Assert.Equal(Success, SetPopupDisallowed(1).result.resultCode);
    }
    #endregion
}
