using System;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The battle scenes Battle11 to Battle44: the name gives the base, as Manager reads it.</summary>
    static void Battle(string name)
    {
        throw new NotImplementedException("issue 7: Battles: UI's battle part and the scenes Battle11 to Battle44");
    }
}
