using System;
using System.Globalization;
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

    /// <summary>Drives the crane with the joystick, along and then up or down, until its claws stand at the point.</summary>
    protected static void Crane(float x, float y)
    {
        Transform claws = Find<Manipulator>().kranCircle;
        Steer("Horizontal", () => x - claws.position.x);
        Steer("Vertical", () => y - claws.position.y);
    }

    /// <summary>Full stick for a frame to see how far it goes, then as much of it as is left, then back to rest.</summary>
    static void Steer(string axis, Func<float> left)
    {
        float start = left();
        Do("axis " + axis + " " + Math.Sign(start), "frames 1");
        float perFrame = Math.Abs(start - left());
        for (int i = 0; i < 200 && Math.Abs(left()) > 0.005f; i++)
        {
            Do("axis " + axis + " " + Mathf.Clamp(left() / perFrame, -1f, 1f).ToString(CultureInfo.InvariantCulture), "frames 1");
        }
        Do("axis " + axis + " 0", "frames 1");
    }

    /// <summary>Welds from one point to another, the welder's tool put at each as the joystick would bring it there.</summary>
    protected static void Weld(Vector2 from, Vector2 to)
    {
        Tool(from);
        Do("call Svarka.SvarkaOn");
        Tool(to);
        Do("call Svarka.SvarkaOff");
    }

    static void Tool(Vector2 at)
    {
        Svarka svarka = Find<Svarka>();
        svarka.svarkaBase.position = new Vector3(at.x, svarka.svarkaBase.position.y, 0f);
        svarka.svarkaTool.position = at;
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        T[] active = UnityEngine.Object.FindObjectsOfType<T>();
        return active.Length > 0 ? active[0] : null;
    }
}
