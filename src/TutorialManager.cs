/// <summary>
/// Counts finished tutorial steps in SecurePrefs. set advances the count only when it is given the
/// next step in order, so repeated or skipped steps change nothing; isFinish is true once all three
/// are done.
/// </summary>
public class TutorialManager
{
    private static TutorialManager _instance;
    public static TutorialManager instance => _instance ?? (_instance = new TutorialManager());
    private static readonly string[] steps = { "StartBattle", "BattlePass", "EndBattle" };

    // Only the next step counts.
    public void set(string step)
    {
        int done = SecurePrefs.instance.getInt("tutorial", 0);
        if (done < steps.Length && steps[done] == step)
        {
            SecurePrefs.instance.set("tutorial", done + 1);
        }
    }

    public static bool isFinish()
    {
        return SecurePrefs.instance.getInt("tutorial", 0) >= steps.Length;
    }
}
