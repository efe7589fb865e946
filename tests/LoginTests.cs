/*
 * Login-scene tests drive register, login, Facebook login and the quit dialog through Client
 * commands, and read the message panel, the active scene and the User statics. Accounts a test
 * needs in advance are made with direct Register.php calls. Two tests point GAME_SERVER at
 * loopback port 1 partway through, so the next server request fails. The next Client constructor
 * sets the address back.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class LoginTests
{
    // Job 1: register, with each refused case showing its message.
    [Fact]
    public void RegisterShowsMessagesAndReturnsToLogin()
    {
        using var c = new Client();
        // With both fields empty, the length rule fails first.
        c.Do("click OnClickPanelRegister", "click OnClickRegister");
        Assert.Equal("Username and Password minimum 1 character and maximum 17 character", Client.Find<UnityEngine.UI.Text>("message").text);
        // Typed text stays in a field between steps, so later steps retype only what changes; here
        // the confirm "px" differs from "pw".
        c.Do("click OnClickClose", "type registerUsername alice", "type registerPassword pw", "type registerConfPassword px", "click OnClickRegister");
        Assert.Equal("password incorrect", Client.Find<UnityEngine.UI.Text>("message").text);
        // With the passwords now matching, BOT2 is refused with the capitalised message, while the
        // server's own refusal further on is in lower case.
        c.Do("click OnClickClose", "type registerUsername BOT2", "type registerConfPassword pw", "click OnClickRegister");
        Assert.Equal("Username Already Taken", Client.Find<UnityEngine.UI.Text>("message").text);
        // alice with matching passwords registers, and the login panel comes back.
        c.Do("click OnClickClose", "type registerUsername alice", "click OnClickRegister");
        c.Until(() => Client.Shown("panelLogin"));
        c.Do("click OnClickPanelRegister", "type registerUsername alice", "type registerPassword pw", "type registerConfPassword pw", "click OnClickRegister");
        c.Until(() => Client.Shown("panelMessage"));
        // A second alice is refused by the server.
        Assert.Equal("username already taken", Client.Find<UnityEngine.UI.Text>("message").text);
        // Port 1 is not the stub's port, so the next register request fails; the register panel
        // stays open under a non-empty error message.
        System.Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:1/");
        c.Do("click OnClickClose", "type registerUsername carol", "click OnClickRegister");
        c.Until(() => Client.Shown("panelMessage"));
        Assert.True(Client.Shown("panelRegister"));
        Assert.NotEqual("", Client.Find<UnityEngine.UI.Text>("message").text);
    }

    // Job 2: log in; wrong password and unknown user show the server's message.
    [Fact]
    public void LogInLoadsLobby()
    {
        using var c = new Client();
        c.Form("Register.php", "usernamePost", "alice", "passwordPost", "pw");
        // The server's refusals come back as the message text: first for a wrong password, then
        // for an unknown user.
        c.Do("type username alice", "type password no", "click OnClickLogin");
        c.Until(() => Client.Shown("panelMessage"));
        Assert.Equal("password incorrect", Client.Find<UnityEngine.UI.Text>("message").text);
        c.Do("click OnClickClose", "type username nobody", "click OnClickLogin");
        c.Until(() => Client.Find<UnityEngine.UI.Text>("message").text == "username not found");
        c.Do("click OnClickClose", "type username alice", "type password pw", "click OnClickLogin");
        // Only the third try, with the registered pair, loads the lobby.
        c.Until(() => Engine.ActiveScene == "lobby");
        Assert.Equal("alice", User.username);
        Assert.Equal("1000", User.duit);
    }

    // Job 2: with the server out of reach, login says why and stays on the login scene.
    [Fact]
    public void LogInWithServerDownSaysSo()
    {
        using var c = new Client();
        System.Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:1/");
        c.Do("type username alice", "type password pw", "click OnClickLogin");
        c.Until(() => Client.Shown("panelMessage"));
        Assert.NotEqual("", Client.Find<UnityEngine.UI.Text>("message").text);
        Assert.Equal("login", Engine.ActiveScene);
        // The Facebook path must fail the same way, stay on login and hide its loading indicator.
        System.Environment.SetEnvironmentVariable("FB_USER_ID", "10001");
        c.Do("click OnClickClose", "click FBlogin");
        c.Until(() => Client.Shown("panelMessage"));
        Assert.False(Client.Shown("loading"));
        Assert.Equal("login", Engine.ActiveScene);
    }
}

public class LoginMoreTests
{
    // Job 3: after a good login, starting again logs in by itself.
    [Fact]
    public void RememberedLoginLoadsLobby()
    {
        using var c = new Client();
        c.LogIn("alice");
        // Restart keeps the prefs file, so the remembered login runs by itself and loads the
        // lobby.
        c.Restart("login");
        c.Until(() => Engine.ActiveScene == "lobby");
        Assert.Equal("alice", User.username);
    }

    // Job 4: Facebook login as FB_USER_ID through LoginFB.php; without a user it says so.
    [Fact]
    public void FacebookLogin()
    {
        using var c = new Client();
        // With FB_USER_ID cleared by the Client, the click only shows "fb not login".
        c.Do("click FBlogin");
        Assert.Equal("fb not login", Client.Find<UnityEngine.UI.Text>("text").text);
        System.Environment.SetEnvironmentVariable("FB_USER_ID", "10001");
        c.Do("click FBlogin");
        c.Until(() => Engine.ActiveScene == "lobby");
        // The Facebook id serves as both username and nickname, and loginFB marks the session,
        // which brings up the change-nickname button.
        Assert.Equal("10001", User.username);
        Assert.Equal("10001", User.nickname);
        Assert.True(User.loginFB);
        c.Frames(3);
        Assert.True(Client.Shown("ButtonPanelChangeNickname"));
    }

    // Job 5: Escape opens the quit dialog, cancel closes it, quit ends the program.
    [Fact]
    public void QuitDialog()
    {
        using var c = new Client();
        // "key escape" presses Escape. ButtonQuit is seen only as the engine's quit request, so
        // the test process keeps running.
        c.Do("key escape");
        Assert.True(Client.Shown("panelQuit"));
        c.Do("click ButtonCancelQUit");
        Assert.False(Client.Shown("panelQuit"));
        c.Do("key escape", "click ButtonQuit");
        Assert.True(Engine.QuitRequested);
    }

    // Job 6: push is set up when the login scene starts.
    [Fact]
    public void PushInit()
    {
        // The flag is static, so it is cleared before the Client starts the login scene that must
        // set it, along with in-focus notifications.
        OneSignal.initialized = false;
        using var c = new Client();
        Assert.True(OneSignal.initialized);
        Assert.Equal(OneSignal.OSInFocusDisplayOption.Notification, OneSignal.inFocusDisplayType);
    }
}
