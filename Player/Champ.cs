using System;
using UnityEngine;

public static partial class Scenes
{
    static void ChampFight()
    {
        throw new NotImplementedException("issue 8: Championships: the ChampFight and ChampConstruct scenes");
    }

    static void ChampConstruct()
    {
        throw new NotImplementedException("issue 8: Championships: the ChampFight and ChampConstruct scenes");
    }
}
