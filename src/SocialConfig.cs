/// <summary>
/// Holds a single integer setting, pvpFilter.
/// </summary>
public class SocialConfig
{
    public int pvpFilter;
}
