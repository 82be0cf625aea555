// A user of the online side, as the database holds it.
public class PlayerInfo
{
    public string uid;
    public string name;
    public string lowName;
    public string data_src;
    public string device;
    // The player's star total when last saved.
    public long relevance;
    public long date;

    public float getStars()
    {
        return relevance;
    }
}
