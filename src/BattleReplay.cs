/*
 * Records a battle as actions stamped with unscaled time, and plays them back on the same clock.
 * StartRecord resets the list and the clock, and addAction stamps each action with the seconds
 * since then. StartReplay resets the clock and the cursor; getActual is polled and gives out at
 * most one due action per call, so actions that are due together come out over successive calls. A
 * replay is stored as UTF-8 JSON, and an empty byte array deserializes to null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

// A recorded battle: both sides, who started, who won and every action in unscaled time.
[Serializable]
public class BattleReplay
{
    public static int version = 1;
    public int v;
    public BattleEntityInfo player;
    public BattleEntityInfo monster;
    public int startTurn;
    public int winner;
    public List<BattleReplayAction> actions = new List<BattleReplayAction>();
    /// <summary>
    /// These are private, so Newtonsoft's default settings leave them out of the JSON; a
    /// deserialized replay starts them at 0.
    /// </summary>
    private float startTime;
    private int next;

    public void StartRecord(BattleEntityInfo p, BattleEntityInfo m)
    {
        v = version;
        player = p;
        monster = m;
        actions.Clear();
        startTime = Time.unscaledTime;
    }

    public void addAction(BattleAction a)
    {
        actions.Add(new BattleReplayAction { time = Time.unscaledTime - startTime, action = a });
    }

    public float getDuration()
    {
        // The duration is the last action's time, or 0 when there are no actions.
        return actions.Count == 0 ? 0 : actions[actions.Count - 1].time;
    }

    public byte[] serialize()
    {
        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
    }

    public static BattleReplay deserialize(byte[] bytes)
    {
        return bytes.Length == 0 ? null : JsonConvert.DeserializeObject<BattleReplay>(Encoding.UTF8.GetString(bytes));
    }

    public void StartReplay()
    {
        startTime = Time.unscaledTime;
        next = 0;
    }

    // The next action whose time has come, else null.
    public BattleReplayAction getActual()
    {
        if (next < actions.Count && actions[next].time <= Time.unscaledTime - startTime)
        {
            return actions[next++];
        }
        return null;
    }

    public bool isEnd()
    {
        return next >= actions.Count;
    }
}

[Serializable]
public class BattleReplayAction
{
    public float time;
    public BattleAction action;
}
