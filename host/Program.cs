// The host program: the engine's part. It builds the scenes, loads "Main", and runs the typed
// commands from standard input, one a line, until quit or a confirmed Quit.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int toolIndex = Array.IndexOf(args, "--tool");
            Scenes.Setup(toolIndex >= 0 && toolIndex + 1 < args.Length ? args[toolIndex + 1] : Scenes.tool, "PlayerPrefs.txt");
            SceneManager.LoadScene("Main");
            Engine.Frames(2);
            string line;
            while (!Application.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Commands.Run(line);
            }
            PlayerPrefs.Save();
        }
    }
}
