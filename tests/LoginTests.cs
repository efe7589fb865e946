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
        c.Do("click OnClickPanelRegister", "click OnClickRegister");
        Assert.Equal("Username and Password minimum 1 character and maximum 17 character", Client.Find<UnityEngine.UI.Text>("message").text);
        c.Do("click OnClickClose", "type registerUsername alice", "type registerPassword pw", "type registerConfPassword px", "click OnClickRegister");
        Assert.Equal("password incorrect", Client.Find<UnityEngine.UI.Text>("message").text);
        c.Do("click OnClickClose", "type registerUsername BOT2", "type registerConfPassword pw", "click OnClickRegister");
        Assert.Equal("Username Already Taken", Client.Find<UnityEngine.UI.Text>("message").text);
        c.Do("click OnClickClose", "type registerUsername alice", "click OnClickRegister");
        c.Until(() => Client.Shown("panelLogin"));
        c.Do("click OnClickPanelRegister", "type registerUsername alice", "type registerPassword pw", "type registerConfPassword pw", "click OnClickRegister");
        c.Until(() => Client.Shown("panelMessage"));
        Assert.Equal("username already taken", Client.Find<UnityEngine.UI.Text>("message").text);
    }

    // Job 2: log in; wrong password and unknown user show the server's message.
    [Fact]
    public void LogInLoadsLobby()
    {
        using var c = new Client();
        c.Form("Register.php", "usernamePost", "alice", "passwordPost", "pw");
        c.Do("type username alice", "type password no", "click OnClickLogin");
        c.Until(() => Client.Shown("panelMessage"));
        Assert.Equal("password incorrect", Client.Find<UnityEngine.UI.Text>("message").text);
        c.Do("click OnClickClose", "type username nobody", "click OnClickLogin");
        c.Until(() => Client.Find<UnityEngine.UI.Text>("message").text == "username not found");
        c.Do("click OnClickClose", "type username alice", "type password pw", "click OnClickLogin");
        c.Until(() => Engine.ActiveScene == "lobby");
        Assert.Equal("alice", User.username);
        Assert.Equal("1000", User.duit);
    }
}
