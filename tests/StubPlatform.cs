using System;
using System.IO;
using System.Runtime.InteropServices;
using Caldafen.PCSDK;

/// <summary>
/// Plays the platform's part through the BaseSDK stand-in's Stub_ exports, and holds the steps
/// that the tests share.
/// </summary>
internal static class StubPlatform
{
    [DllImport("BaseSDK", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Stub_RenewAccessToken(int expireIn);

    [DllImport("BaseSDK", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void Stub_NotifyOverImmersion(string warningMessage, int elapsedTimeInHours, int minExposureTimeInSeconds);

    [DllImport("BaseSDK", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void Stub_NotifyShutdown(int inadvanceTimeInMinutes, string shutdownMessage, int exposureTimeInSeconds);

    [DllImport("libc", EntryPoint = "dup")]
    private static extern int Dup(int fd);

    [DllImport("libc", EntryPoint = "dup2")]
    private static extern int Dup2(int fd, int newFd);

    [DllImport("libc", EntryPoint = "close")]
    private static extern int Close(int fd);

    public static Base.CaldafenPCInitializeParam InitParam(string gameId = "GAME01")
    {
        return new Base.CaldafenPCInitializeParam { environment = "live", gameId = gameId, applicationKey = "app-key" };
    }

    /// <summary>
    /// Initializes BaseSDK and pumps the callbacks; returns the outcome that the callback got.
    /// </summary>
    public static Base.CallbackResult Initialize(Base.CaldafenPCInitializeParam initParam)
    {
        Base.CallbackResult? outcome = null;
        Base.Base_Initialize(initParam, result => outcome = result);
        Base.Base_RunCallback();
        return outcome.Value;
    }

    public static Base.CallbackResult Initialize()
    {
        return Initialize(InitParam());
    }

    /// <summary>
    /// Full collections, as a game's runtime may run between a call and the next Base_RunCallback.
    /// </summary>
    public static void CollectGarbage()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    /// <summary>
    /// Runs action with the process's standard output (where native code prints) sent to a file,
    /// and returns what was printed.
    /// </summary>
    public static string CaptureNativeOutput(Action action)
    {
        string path = Path.GetTempFileName();
        int saved = Dup(1);
        using (FileStream file = new FileStream(path, FileMode.Create))
        {
            Dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
            try
            {
                action();
            }
            finally
            {
                Dup2(saved, 1);
                Close(saved);
            }
        }
        string printed = File.ReadAllText(path);
        File.Delete(path);
        return printed;
    }
}
