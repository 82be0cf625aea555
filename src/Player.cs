/// <summary>
/// Loaded lazily from the "player" game data. getName uses the multiplayer nickname and falls back
/// to the text for key player when the nickname is missing or empty.
/// </summary>
public class Player
{
    private static Player _instance;
    public static Player instance => _instance ?? (_instance = GameData.get<Player>("player"));

    // Carried from battle to battle.
    public float mp;
    public BattleEntityInfo stats;

    public string getName()
    {
        string nick = MultiplayerSocial.instance != null ? MultiplayerSocial.instance.getNickName() : string.Empty;
        return string.IsNullOrEmpty(nick) ? TextLang.get("player") : nick;
    }
}
