// Stand-in for the PvP relay (a game's server, not rebuilt here): a match is a battle against
// another player, who answers each pass of the player with a pass of its own.
public class MultiplayerBattleManager
{
    public static MultiplayerBattleManager instance = new MultiplayerBattleManager();
    public bool active;
    // 0 friendly, 1 ranked, 2 event
    public int battleMode;

    public void startMatch(int mode, string opponentName)
    {
        active = true;
        battleMode = mode;
        BattleEntityInfo opponent = BattleEntityInfo.getDefault();
        opponent.playerName = opponentName;
        MonsterCatchManager.startHunt(BattleEntityInfo.getDefault(), opponent);
    }

    // The action comes flipped, as the peer sees it.
    public void sendActionData(BattleAction action)
    {
        if (action.pass)
        {
            MonsterCatchManager.doAction(new BattleAction { pass = true });
        }
    }

    public void finish()
    {
        active = false;
    }
}
