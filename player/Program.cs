using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The start: builds the scene as the Unity player would load it (the UI root carrying the
/// StartupContextView, the event system and the _Systems object), then runs frames headless until
/// the game quits or for the seconds given on the command line. The player's taps come from
/// standard input, one a line: "<object path> <message>" sends the message a button would send to
/// that object once it is on screen (e.g. "LegalAgreement OnAcceptButtonPressed").
/// </summary>
public static class Program
{
    /// <summary>
    /// A player taps a button a moment after it shows, not in the frame it is made.
    /// </summary>
    private const float TAP_DELAY = 0.5f;

    private static readonly ConcurrentQueue<string> _taps = new ConcurrentQueue<string>();

    private static float _targetSeenAt = -1f;

    public static int Main(string[] args)
    {
        CreateScene();
        ReadTaps(System.Console.In);
        double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : double.PositiveInfinity;
        double end = Time.realtimeSinceStartup + seconds;

        while (!PlayerLoop.QuitRequested && Time.realtimeSinceStartup < end)
        {
            PlayerLoop.Run(PlayerLoop.FrameTime);
            DeliverTap();
        }

        PlayerLoop.SendApplicationQuit();
        return 0;
    }

    /// <summary>
    /// The scene's root objects; the context view is the UI canvas that the windows hang under.
    /// </summary>
    public static GameObject CreateScene()
    {
        // The Unity player's runtime (Mono) carries the legacy code pages, e.g. IBM437 that the
        // zip library reads entry names in; .NET has them once registered.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        new GameObject("_Systems");
        new GameObject("EventSystem", typeof(EventSystem), typeof(SingleTouchInputModule));
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.AddComponent<StartupContextView>();
        return canvas;
    }

    private static void ReadTaps(TextReader input)
    {
        Thread reader = new Thread(() =>
        {
            string line;

            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    _taps.Enqueue(line.Trim());
                }
            }
        });
        reader.IsBackground = true;
        reader.Start();
    }

    /// <summary>
    /// The first waiting tap is delivered once its object is on screen.
    /// </summary>
    private static void DeliverTap()
    {
        string tap;

        if (!_taps.TryPeek(out tap))
        {
            return;
        }

        int split = tap.LastIndexOf(' ');
        GameObject target = split > 0 ? GameObject.Find(tap.Substring(0, split)) : null;

        if (target == null || !target.activeInHierarchy)
        {
            _targetSeenAt = -1f;
            return;
        }

        if (_targetSeenAt < 0f)
        {
            _targetSeenAt = Time.realtimeSinceStartup;
        }

        if (Time.realtimeSinceStartup - _targetSeenAt >= TAP_DELAY && _taps.TryDequeue(out tap))
        {
            _targetSeenAt = -1f;
            Debug.Log("Tap: " + tap);
            target.SendMessage(tap.Substring(split + 1));
        }
    }
}
