// Stand-in for the Facebook SDK for Unity (sign-in and analytics): it answers at once and prints
// what would be sent.
using UnityStandIn;

namespace Facebook
{
    public delegate void InitDelegate();
}

public static class FB
{
    public static bool IsInitialized { get; private set; }

    public static void Init(Facebook.InitDelegate onInitComplete)
    {
        IsInitialized = true;
        Player.Log.WriteLine("[Facebook] init");
        if (onInitComplete != null) onInitComplete();
    }

    public static void ActivateApp() { Player.Log.WriteLine("[Facebook] activate app"); }

    public static class AppEvents
    {
        public static void LogEvent(string logEvent) { Player.Log.WriteLine("[Facebook] event " + logEvent); }
    }
}

namespace Facebook.MiniJSON
{
    /// <summary>The SDK's JSON helper, of which nothing is called.</summary>
    public static class Json { }
}
