/// <summary>
/// Keeps the star total in SecurePrefs under stars; addStars saves the new sum and logs the amount
/// with its source.
/// </summary>
public class Stars
{
    private static Stars _instance;
    public static Stars instance => _instance ?? (_instance = new Stars());

    public int get()
    {
        return SecurePrefs.instance.getInt("stars", 0);
    }

    public void addStars(int amount, string source)
    {
        SecurePrefs.instance.set("stars", get() + amount);
        Analytics.LogEvent("Stars", source, amount);
    }
}
