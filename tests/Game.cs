using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share the player's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as `dotnet run --project example` does and plays commands as a player types
/// them, returning what the game printed.
/// </summary>
public static class Game
{
    public static string Play(params string[] commands)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(string.Join("\n", commands)));
        Program.Main();
        return output.ToString();
    }

    /// <summary>
    /// Goes on in the scene that is running.
    /// </summary>
    public static string More(params string[] commands)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Player.Run(new StringReader(string.Join("\n", commands)));
        return output.ToString();
    }

    /// <summary>
    /// Presses the card, moves the pointer over stage cell (x, y) and lets go.
    /// </summary>
    public static string Drag(string card, int x, int y)
    {
        return $"over {card}\ndown\nwait 0.1\nmouse {640 + (x - 14.5f) * 36} {360 + (y - 9.5f) * 36}\nwait 1\nup\nover\nwait 0.5";
    }

    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    public static MaterialPropertyBlock Block(string name)
    {
        var block = new MaterialPropertyBlock();
        Find<SpriteRenderer>(name).GetPropertyBlock(block);
        return block;
    }

    public static void Same(Color expected, Color actual)
    {
        Assert.Equal(new[] { expected.r, expected.g, expected.b, expected.a }, new[] { actual.r, actual.g, actual.b, actual.a }, (x, y) => System.Math.Abs(x - y) < 0.01f);
    }
}
