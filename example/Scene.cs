// The scene and the player's input: what the Unity editor and its event system would do. Builds
// every manager and view, wired as the inspector would, and turns each input line into the tap,
// button or typed text a player would make.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each field holds an object that build creates and wires, so that input can reach it later; build
/// must therefore run before any input line is handled.
/// </summary>
public static class Scene
{
    public static MonsterCatchManager hunt;
    static MapScreen map;
    public static bool quit;
    static MonsterFoundManager found;
    static MsgManager msg;
    static CloudView cloud;
    static Text players;
    static Dictionary<string, ButtonAnim> buttons;
    /// <summary>
    /// The players found by the last search, recent or top command; "view N" picks from this list
    /// by the same index that list printed.
    /// </summary>
    static List<PlayerInfo> search = new List<PlayerInfo>();
    /// <summary>
    /// The world records last fetched by the "records" command; "replay world N" indexes into this
    /// list, so "records" has to come first.
    /// </summary>
    static List<RecordInfo> world = new List<RecordInfo>();

    /// <summary>
    /// Inactive objects stand for panels that stay hidden until the game shows them.
    /// </summary>
    static GameObject obj(string name, bool active = true)
    {
        GameObject o = new GameObject(name);
        o.SetActive(active);
        return o;
    }

    /// <summary>
    /// Each component gets its own object, so its active state can be checked on its own, as press
    /// does.
    /// </summary>
    static T add<T>(string name, bool active = true) where T : Component, new()
    {
        return obj(name, active).AddComponent<T>();
    }

    // A view and its Text on one object.
    static T view<T>(string name, bool active = true) where T : MonoBehaviour, new()
    {
        Text text = add<Text>(name, active);
        T view = text.gameObject.AddComponent<T>();
        // Reflection sets a public field named "text" only when T declares one; other types keep
        // the Text only as a component, which is why WriteTextScreen's title is fetched with
        // GetComponent below.
        typeof(T).GetField("text")?.SetValue(view, text);
        return view;
    }

    /// <summary>
    /// One battle side: its name view, an animator, separate HP and MP bars each with its own Text,
    /// and a turn marker that starts hidden.
    /// </summary>
    static BattleEntity entity(string name)
    {
        BattleEntity e = view<BattleEntity>(name);
        e.animator = e.gameObject.AddComponent<Animator>();
        e.hpBar = view<BattleBar>(name + " hp");
        e.mpBar = view<BattleBar>(name + " mp");
        e.turnMark = obj(name + " turn", false);
        return e;
    }

    public static void build()
    {
        map = add<MapScreen>("map");
        map.buttons = obj("map buttons");
        map.stars = add<Text>("stars");
        add<Sounds>("sounds").buttons = new[] { add<AudioSource>("button sound") };
        // Every button plays sound 1 and grows to 1.2 over 0.1 seconds; the dictionary key is the
        // command word that press looks up.
        buttons = new[] { "attack", "pass", "spell", "potion", "exit", "close", "login", "nick", "code", "redeem" }.ToDictionary(n => n, n =>
        {
            ButtonAnim b = add<ButtonAnim>(n + " button");
            b.sound = 1;
            b.toSize = 1.2f;
            b.duration = 0.1f;
            return b;
        });
        // Only the login button gets an Animator.
        buttons["login"].gameObject.AddComponent<Animator>();

        hunt = add<MonsterCatchManager>("hunt");
        hunt.screen = obj("battle", false);
        hunt.anim = hunt.screen.AddComponent<Animator>();
        hunt.weaponView = view<WeaponView>("weapon");
        hunt.attackButtons = obj("attack buttons", false);
        hunt.player = entity("player");
        hunt.monster = entity("monster");
        hunt.bar = view<BattleSlicedBar>("bar", false);
        hunt.attackView = obj("attack view", false);
        hunt.log = view<BattleLog>("log", false);
        hunt.rate = view<BattleRate>("rate");
        hunt.timeout = view<BattleTimeout>("timeout");
        hunt.normalSkillView = view<BattleSkillView>("skill");
        hunt.powerups = view<BattlePowerups>("potions", false);
        hunt.replayView = obj("replay", false);
        hunt.potionSound = add<AudioSource>("potion sound");
        hunt.stopBarSound = add<AudioSource>("bar sound");
        hunt.win = obj("win window", false);
        hunt.loose = obj("lose window", false);
        hunt.record = obj("record window", false);
        hunt.winText = add<Text>("win text");
        hunt.lendMusic = add<AudioSource>("battle music").gameObject.AddComponent<SoundFade>();
        hunt.endIntervalDuration = 1f;

        found = add<MonsterFoundManager>("found");
        found.screen = obj("new monster", false);
        found.monsterView = view<MonsterView>("new monster name");

        msg = add<MsgManager>("messages");
        msg.panel = obj("message", false);
        msg.text = add<Text>("message text");
        WriteTextScreen write = view<WriteTextScreen>("write text", false);
        write.title = write.GetComponent<Text>();
        add<LoadingManager>("loading manager").panel = obj("loading", false);
        MenuManager menu = view<MenuManager>("menu");
        menu.playersMenu = obj("players menu", false);
        add<PVPArena>("arena").text = add<Text>("arena text");
        players = add<Text>("players");

        MultiplayerSocial social = add<MultiplayerSocial>("social");
        social.nickScreen = obj("nick screen", false);
        // The social players screen and the menu's players panel are the same object, so either
        // manager's show or hide affects both.
        social.playersScreen = menu.playersMenu;
        cloud = view<CloudView>("cloud code", false);
    }

    // A button works only while it is shown.
    static void press(string button, GameObject panel, Action action)
    {
        // A hidden panel means the button can't be reached: the attempt is logged, and neither the
        // click nor the action happens.
        if (!panel.activeSelf)
        {
            Debug.Log(button + " is not shown");
            return;
        }
        // The click goes to the button first, so its sound and animation start before the action
        // runs.
        buttons[button].OnPointerClick(new PointerEventData());
        action();
    }

    static void list(IEnumerable<string> lines)
    {
        // Lines are numbered from 0 to match the indexes that later commands take, e.g. ["a", "b"]
        // shows "0. a | 1. b".
        players.text = string.Join(" | ", lines.Select((l, i) => i + ". " + l));
    }

    static BattleReplay replay(string[] args)
    {
        // "last" is the last PvP replay, "world N" is entry N of the fetched world records, and a
        // bare number is the player's own record N; a word that isn't a number makes int.Parse
        // throw.
        if (args[0] == "last")
        {
            return PVPArena.instance.lastReplay;
        }
        if (args[0] == "world")
        {
            // A record with empty data deserializes to null.
            return BattleReplay.deserialize(world[int.Parse(args[1])].data);
        }
        return BattleRecordsManager.instance.records[int.Parse(args[0])];
    }

    public static void input(string line)
    {
        // The limit of 2 keeps the rest of the line as one argument: "type hello world" gives
        // "type" and "hello world".
        string[] words = line.Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : string.Empty;
        MultiplayerSocial social = MultiplayerSocial.instance;
        switch (words[0])
        {
            case "hunt": MonsterCatchManager.startHunt(arg); break;
            case "attack": press("attack", hunt.attackButtons, () => hunt.startAttack()); break;
            case "tap": press("attack", hunt.bar.gameObject, () => hunt.bar.OnPointerClick(new PointerEventData())); break;
            case "spell": press("spell", hunt.attackButtons, () => MonsterCatchManager.useSpell(arg)); break;
            case "potion": press("potion", hunt.powerups.gameObject, () => hunt.powerups.use(arg)); break;
            case "pass": press("pass", hunt.attackButtons, () => hunt.pass()); break;
            case "exit": press("exit", hunt.screen, () => hunt.forceExit()); break;
            case "close": press("close", found.screen, () => found.hide()); break;
            // The message answers need no button check and go straight to the message manager.
            case "ok": case "yes": msg.answer(true); break;
            case "no": msg.answer(false); break;
            // Typed text uses the redeem button's click, but only while the write screen is shown.
            case "type": press("redeem", WriteTextScreen.instance.gameObject, () => WriteTextScreen.instance.submit(arg)); break;
            case "login":
                press("login", map.buttons, () =>
                {
                    if (arg == "play") social.loginPlay(); else social.login();
                });
                break;
            case "players": social.loginAndShowScreen(); break;
            case "nick":
                press("nick", social.nickScreen, () =>
                {
                    // The taken-name check is skipped for "cancel"; when the name is taken an
                    // error shows and the nick screen stays open.
                    if (arg != "cancel" && social.hasNickName(arg))
                    {
                        MsgManager.showError(TextLang.get("nick_taken"));
                        return;
                    }
                    social.nickScreen.SetActive(false);
                    if (arg == "cancel") social.cancelCreate(); else social.createPlayer(arg);
                });
                break;
            case "search": case "recent": case "top":
                // The last argument picks the search mode, 2 for top, 1 for recent and 0 for a
                // plain search; the callback lists the filled search list with each player's
                // stars.
                social.SearchPlayer(arg, search, () => list(search.Select(p => p.name + " " + p.getStars() + " " + TextLang.get("stars"))), words[0] == "top" ? 2 : words[0] == "recent" ? 1 : 0);
                break;
            case "view": social.startViewUser(search[int.Parse(arg)]); break;
            case "back": social.stopViewUser(); break;
            case "who": players.text = social.getNickName() + (social.isView() ? " (view)" : string.Empty); break;
            case "code": press("code", map.buttons, () => cloud.gameObject.SetActive(true)); break;
            case "redeem": press("redeem", cloud.gameObject, () => cloud.reddem()); break;
            case "save": social.save(); break;
            // With no argument, the match starts with 1.
            case "pvp": MultiplayerBattleManager.instance.startMatch(arg == string.Empty ? 1 : int.Parse(arg), "Rival"); break;
            case "records":
                world = social.getBattleRecords();
                list(world.Select(r => r.duration + "s, " + r.date.ToShortDateString()));
                break;
            case "replay": MonsterCatchManager.replayHunt(replay(arg.Split(' '))); break;
            // When no data comes back, the ?. leaves the players text null.
            case "get": players.text = social.getData(arg)?.ToString(Newtonsoft.Json.Formatting.None); break;
            case "quit": quit = true; break;
            default: Debug.Log("unknown input: " + line); break;
        }
    }
}
