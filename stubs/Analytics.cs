// Stand-in for the analytics service: events go to the log.
public static class Analytics
{
    public static void LogEvent(string category, string action, int value)
    {
        UnityEngine.Debug.Log("Analytics: " + category + ", " + action + ", " + value);
    }
}
