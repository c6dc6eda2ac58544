using System;
using System.IO;
using UnityEngine;

/// <summary>Drives the game as the player does, and hands back what it printed.</summary>
public abstract class PlayerFixture : Fixture
{
    /// <summary>Starts at the scene, then runs the commands.</summary>
    protected static string Play(string scene, params string[] commands)
    {
        return Printed(() =>
        {
            Program.Start(scene);
            foreach (string c in commands) Program.Run(c);
        });
    }

    protected static string Do(params string[] commands)
    {
        return Printed(() =>
        {
            foreach (string c in commands) Program.Run(c);
        });
    }

    static string Printed(Action run)
    {
        TextWriter old = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            run();
        }
        finally
        {
            Console.SetOut(old);
        }
        return output.ToString();
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }
}
