namespace ObnoVo.Fight
{
    public enum g_emFightCamp
    {
        None = -1,
        Player = 0,
        Friend = 1,
        NPC = 2,
        Free = 3,
        // the hostile camp: the UI and events name it Enemy, the fabao's targeting NPC
        Enemy = NPC
    }

    public enum g_emFightBodyType
    {
        Npc = 0,
        Building = 1
    }

    public enum g_emEnemyType
    {
        None = 0,
        Attacker = 1
    }

    public enum g_emFaBaoP
    {
        AttackPower = 0,
        AttackRate,
        FlySpeed,
        MoveSpeed,
        RotSpeed,
        Scale,
        TailLenght,
        MaxLing,
        LingRecover,
        KnockBackAddition,
        KnockBackResistance
    }
}
