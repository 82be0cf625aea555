using System;

// A value type: the queued copy keeps the sender's view while the copy sent to the peer is flipped.
[Serializable]
public struct BattleAction
{
    public bool pass;
    public bool isSelf;
    public string selfName;
    public int pd;
    // 0 hit, 1 critical, 2 miss, 3 fatal
    public int type;
    public StrokeAnimType strokeAnim;
    public int power;
    public EffectSnapshot effect;
    public string effectName;
    public int mp;
}
