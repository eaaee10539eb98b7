// Stand-in for the Adjust SDK (analytics): an event is sent at once, that is printed.
using UnityStandIn;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        internal readonly string token;
        internal string revenue = "";
        public AdjustEvent(string eventToken) { token = eventToken; }
        public void setRevenue(double amount, string currency) { revenue = " revenue " + amount + " " + currency; }
    }

    public static class Adjust
    {
        public static void trackEvent(AdjustEvent adjustEvent) { Player.Log.WriteLine("[Adjust] event " + adjustEvent.token + adjustEvent.revenue); }
    }
}
