using System.Globalization;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The start: builds the scene as the Unity player would load it (the UI root carrying the
/// StartupContextView, and the _Systems object), then runs frames headless until the game quits
/// or for the seconds given on the command line.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        CreateScene();

        if (args.Length > 0)
        {
            PlayerLoop.Run(double.Parse(args[0], CultureInfo.InvariantCulture));
        }
        else
        {
            PlayerLoop.RunUntilQuit();
        }

        PlayerLoop.SendApplicationQuit();
        return 0;
    }

    /// <summary>
    /// The scene's root objects; the context view is the UI canvas that the windows hang under.
    /// </summary>
    public static GameObject CreateScene()
    {
        new GameObject("_Systems");
        new GameObject("EventSystem", typeof(EventSystem), typeof(SingleTouchInputModule));
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.AddComponent<StartupContextView>();
        return canvas;
    }
}
