using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using VirtualGreenPlanner;
using VirtualGreenPlanner.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the host does, in a fresh engine with an empty preferences file and no
/// listeners left on the static events; the helpers type the host's commands.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected readonly string prefsPath = Path.GetTempFileName();
    protected readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;

    protected HostTest(string tool = nameof(CreateAreaTriangulationCGAL))
    {
        File.Delete(prefsPath);
        foreach (Type type in new[] { typeof(UIControllerUI), typeof(UIControllerSettingsMenu), typeof(CreateAreaTriangulation), typeof(CreateAreaTriangulationCGAL), typeof(CreateAreaTriangulationVoronoi) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral))
            {
                field.SetValue(null, field.FieldType == typeof(bool) ? false : null);
            }
        }
        Console.SetOut(log);
        Scenes.Setup(tool, prefsPath);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        Engine.Frames(2);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        File.Delete(prefsPath);
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Commands.Run(command);
        }
    }

    /// <summary>
    /// A still left click at screen pixel (x, y), which the city camera maps to world (x, z).
    /// </summary>
    protected static void Click(int x, int y)
    {
        Run($"mouse {x} {y}", "press 0", "release 0");
    }

    protected static void OpenCity(string city = "Helsinki")
    {
        Run("click " + city + "Button", "frames 5");
    }

    /// <summary>
    /// Clicks the outline's corners, then its first marker again to close it.
    /// </summary>
    protected static void DrawZone(string button, params (int x, int y)[] corners)
    {
        Run("click " + button);
        foreach ((int x, int y) in corners.Append(corners[0]))
        {
            Click(x, y);
        }
        Run("frames 40");
    }

    protected static GameObject[] Objects(string name)
    {
        return Enumerable.Range(0, UnityEngine.SceneManagement.SceneManager.sceneCount)
            .SelectMany(i => UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects())
            .SelectMany(o => o.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).Where(o => o.name == name).ToArray();
    }

    protected static GameObject Find(string name)
    {
        return Objects(name).Single();
    }

    protected static T Element<T>(string name) where T : UnityEngine.UIElements.VisualElement
    {
        return Commands.Element<T>(name);
    }
}
