// The start of the program, playing Unity's part: loads the first scene, runs the frames in real
// time and turns the typed commands into input; `show` prints what is on screen.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Start(args.Length > 0 ? args[0] : "login");
        var clock = System.Diagnostics.Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)Math.Min(now - last, 0.25));
            last = now;
            if (Engine.frameCount > 3 && now >= waitUntil)
            {
                if (lines.IsCompleted) break;
                if (lines.TryTake(out string line))
                {
                    if (line.Trim() == "quit") break;
                    if (line.Trim().StartsWith("wait ")) waitUntil = now + double.Parse(line.Trim().Substring(5));
                    else Commands.Run(line);
                }
            }
            Thread.Sleep(Math.Max(0, (int)((last + 1.0 / 30 - clock.Elapsed.TotalSeconds) * 1000)));
        }
    }

    // Loads the first scene at the end of the first frame, inside it, as Unity does.
    public static void Start(string scene)
    {
        Engine.SceneBuilder = Scenes.Build;
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
    }
}
