public class MapsPersistenceManager
{
    private static MapsPersistenceManager _instance;
    public static MapsPersistenceManager instance => _instance ?? (_instance = new MapsPersistenceManager());

    // The maps are the player's own unless another player's data is viewed.
    public bool isNormalMode()
    {
        return SecurePrefs.instance.isNormalMode();
    }
}
