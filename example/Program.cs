using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: registers the scene as build index 0, loads it and runs the player on the commands
/// read from standard input until they end.
/// </summary>
public static class Program
{
    public static void Main()
    {
        SceneManager.AddScene(0, GameScene.Build);
        SceneManager.LoadScene(0);
        Player.Run(Console.In);
    }
}
