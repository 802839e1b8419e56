/*
 * Exits with 2 on wrong argument count, 1 when Initialize reports failure, and 0 otherwise,
 * including when the launch check says to restart through the launcher.
 */
using System;
using Caldafen.PCSDK;

/// <summary>
/// What a game does at its start: the launch check, then Initialize, the callbacks pumped until
/// Initialize has answered, the signed-in user, and UnInitialize.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.WriteLine("usage: example <environment> <gameId> <applicationKey>");
            return 2;
        }

        Base.CaldafenPCInitializeParam initParam = new Base.CaldafenPCInitializeParam
        {
            environment = args[0],
            gameId = args[1],
            applicationKey = args[2],
        };

        if (Base.Base_RestartAppIfNecessary(initParam))
        {
            Console.WriteLine("The game must be started through the launcher; quitting.");
            return 0;
        }

        Base.CallbackResult? initialized = null;
        Base.Base_Initialize(initParam, result => initialized = result);
        // initialized stays null until the Initialize callback has run, so this loop keeps calling
        // Base_RunCallback and never ends if that callback is never invoked.
        while (initialized == null)
        {
            Base.Base_RunCallback();
        }

        if (!initialized.Value.result.IsSuccessful())
        {
            Console.WriteLine("Initialize failed: " + initialized.Value.result);
            return 1;
        }

        Base.CaldafenPCUser user = default;
        // The user is printed only when Base_GetUser reports success; otherwise "no user" is
        // printed.
        Console.WriteLine(Base.Base_GetUser(ref user).IsSuccessful() ? user.ToString() : "no user");
        Base.Base_UnInitialize();
        return 0;
    }
}
