/*
 * Drives one game client inside the test process. The constructor points the database and
 * game-server environment variables at a StubServer on a loopback port and at a fresh prefs file.
 * Restart then resets the engine, the database and the static Room and User state, and starts a
 * scene. Time moves only through Engine.Step in 1/30 s frames, which Frames, Seconds, Until and Do
 * call. Screen returns what Commands.Show appends to Log, so tests check the rendered text. Tests
 * run one at a time, as these shared statics and environment variables need.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Firebase.Database;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One client of the game, as the start command makes it, against a stub server in this process.
public sealed class Client : IDisposable
{
    public readonly StubServer Server;
    public readonly List<string> Log = new List<string>();
    /// <summary>
    /// Each Client gets its own temp file, deleted before use so the client starts with no saved
    /// prefs; Restart keeps it, and Dispose removes it.
    /// </summary>
    readonly string prefs = Path.GetTempFileName();

    public Client(string scene = "login", StubServer server = null, int port = 0)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (server == null)
        {
            // Binding to port 0 makes the OS pick a free loopback port; the probe is stopped at
            // once so the StubServer can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new StubServer(port);
        }
        Server = server;
        Environment.SetEnvironmentVariable("GAME_DATABASE", "http://127.0.0.1:" + port + "/db/");
        Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + port + "/");
        // With FB_USER_ID cleared, Facebook login has no user until a test sets one.
        Environment.SetEnvironmentVariable("FB_USER_ID", null);
        File.Delete(prefs);
        Environment.SetEnvironmentVariable("GAME_PREFS", prefs);
        Restart(scene);
    }

    // Starts the client again, as a new process would: the statics as loaded, the prefs file kept.
    public void Restart(string scene)
    {
        Engine.Reset();
        FirebaseDatabase.Reset();
        Engine.Output = Log.Add;
        // These statics outlive a scene, so they are reset by hand: Room fields to null and false,
        // and User to seed values (duit "1000", gems "0") that a login overwrites.
        Room.type = Room.number = Room.player = Room.rematch = null;
        Room.balik = Room.noRematch = false;
        User.username = "aa";
        User.nickname = "000";
        User.duit = "1000";
        User.gems = "0";
        User.loginFB = false;
        Program.Start(scene);
        // Three frames let the scene's start-up run before the test looks at it.
        Frames(3);
    }

    public void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Step(1 / 30f);
    }

    public void Seconds(float s)
    {
        // The frame count is truncated: 10 s gives 300 frames, and 0.05 s gives 1 frame.
        Frames((int)(s * 30));
    }

    // Steps frames until the condition holds; fails after the given number of seconds.
    public void Until(Func<bool> condition, float seconds = 10)
    {
        // The condition is checked before each step, so one that already holds costs no frame; the
        // default 10 s allows 300 steps.
        for (int i = 0; i < seconds * 30; i++)
        {
            if (condition()) return;
            Engine.Step(1 / 30f);
        }
        // Only the last 30 "log:" lines, the game's Debug.Log output, go into the failure message.
        Assert.Fail("timed out; log:\n" + string.Join("\n", Log.Where(l => l.StartsWith("log:")).TakeLast(30)));
    }

    public void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Commands.Run(command);
            // Two frames after each command let its handlers run before the next command.
            Frames(2);
        }
    }

    public string Screen()
    {
        // Only the lines added from this count on are returned, so earlier log output is left out.
        int from = Log.Count;
        Commands.Show();
        return string.Join("\n", Log.Skip(from));
    }

    public void UntilShown(string text, float seconds = 10)
    {
        Until(() => Screen().Contains(text), seconds);
    }

    public static T Find<T>(string name) where T : Component
    {
        return GameObject.Find(name)?.GetComponent<T>();
    }

    public static bool Shown(string name)
    {
        return GameObject.Find(name) != null;
    }

    public object Db(string path)
    {
        return Server.Get(path);
    }

    public string Form(string path, params string[] fields)
    {
        var form = new WWWForm();
        // Fields are name, value pairs in order: ("usernamePost", "bob", "passwordPost", "pw")
        // gives two form fields. The request goes to the server directly, with no UI involved.
        for (int i = 0; i < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
        return new WWW("http://game-server.example/php/" + path, form).text;
    }

    public void LogIn(string username, string password = "pw")
    {
        // The account is registered first so it exists; if the name is already registered, the
        // server refuses it and the login still goes ahead.
        Form("Register.php", "usernamePost", username, "passwordPost", password);
        Do("type username " + username, "type password " + password, "click OnClickLogin");
        Until(() => Engine.ActiveScene == "lobby");
        Frames(5);
    }

    public void Dispose()
    {
        Server.Stop();
        File.Delete(prefs);
    }
}
