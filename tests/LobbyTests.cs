/*
 * Lobby, panel and social tests run scripted UI commands on a Client and check the screen text,
 * the UI objects and the stub server's data. Rooms of other clients are written straight into the
 * server under small/<number>, with Seat building each player record, so one Client is enough.
 * Accounts and friendships are set up with direct Form calls to the server's PHP pages before the
 * UI is driven. Waits use Until or UntilShown because database and web replies arrive over several
 * frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Every leaf value is a string, and nickname falls back to username; placeCard and quit are
    /// nested maps.
    /// </summary>
    internal static Dictionary<string, object> Seat(string username, string nickname = null)
    {
        return new Dictionary<string, object>
        {
            { "username", username }, { "nickname", nickname ?? username }, { "duit", "1000" }, { "win", "null" }, { "counting", "false" }, { "hand", "0" },
            { "placeCard", new Dictionary<string, object> { { "lambang", "-1" }, { "angka", "-1" } } },
            { "quit", new Dictionary<string, object> { { "onQuit", "false" }, { "count", "0" } } }
        };
    }

    // A room written as another client's FireBasePlayer and SettingData would write it.
    internal static void OtherRoom(Client c, string number, int totalPlayer, params string[] players)
    {
        // players[0] becomes master and the seats fill player0, player1 and so on in order;
        // totalPlayer is written as a number, while statusbermain is the string "false".
        c.Server.Set("small/" + number + "/statusbermain", "false");
        c.Server.Set("small/" + number + "/totalPlayer", totalPlayer);
        c.Server.Set("small/" + number + "/master", players[0]);
        for (int i = 0; i < players.Length; i++) c.Server.Set("small/" + number + "/players/player" + i, Seat(players[i]));
    }

    // Job 7: the logged-in user's name, duit and gems are shown.
    [Fact]
    public void UserDataShown()
    {
        using var c = new Client();
        c.LogIn("alice");
        // Restart seeds gems as "0", so a "5" on screen shows the values the login brought in, not
        // the seeds.
        string screen = c.Screen();
        Assert.Contains("name: \"alice\"", screen);
        Assert.Contains("duit: \"1000\"", screen);
        Assert.Contains("gems: \"5\"", screen);
    }

    // Job 8: the room list of a type follows the rooms as they come and go.
    [Fact]
    public void RoomListIsLive()
    {
        using var c = new Client();
        c.LogIn("alice");
        // Room 1 is written before the list opens and room 2 after, so both the first load and a
        // live addition are checked.
        OtherRoom(c, "1", 2, "bob");
        c.Do("click OnClickRoomSmall");
        c.UntilShown("Room 1");
        OtherRoom(c, "2", 3, "carol");
        c.UntilShown("Room 2");
        // Writing null removes the whole room node, and the row must then drop out of the list.
        c.Server.Set("small/1", null);
        c.Until(() => !c.Screen().Contains("Room 1"));
        c.Do("click OnClickKembali");
        Assert.True(Client.Shown("PanelTableList"));
        Assert.False(Client.Shown("PanelRoomList"));
    }

    // Job 9: a room for 2..4 players is written and this player sits at player0.
    [Fact]
    public void CreateRoom()
    {
        using var c = new Client();
        c.LogIn("alice");
        // The count starts at 2. Two plus steps reach the upper bound 4, which hides plus; two
        // minus steps return to the lower bound 2, which hides minus.
        c.Do("click OnClickRoomSmall", "click OnClickJumlah", "click OnClickPlus", "click OnClickPlus");
        Assert.Equal("4", Client.Find<Text>("jumlahText").text);
        Assert.False(Client.Shown("OnClickPlus"));
        c.Do("click OnClickMin", "click OnClickMin");
        Assert.Equal("2", Client.Find<Text>("jumlahText").text);
        Assert.False(Client.Shown("OnClickMin"));
        // One plus makes 3 seats. Numbers come back from the server as long, hence 3L and 100L.
        // With no other small rooms, the new room is number 1.
        c.Do("click OnClickPlus", "click OnClickCreateRoom");
        c.UntilShown("pemain : 1");
        Assert.Equal(3L, c.Db("small/1/totalPlayer"));
        Assert.Equal(100L, c.Db("small/1/taruhan"));
        Assert.Equal("alice", c.Db("small/1/players/player0/username"));
        Assert.Equal("player0", Room.player);
    }

    // Job 10: a row joins its room at the next seat; a full room is not joined; taking the last seat
    // deals and opens the game.
    [Fact]
    public void JoinRoom()
    {
        using var c = new Client();
        c.LogIn("alice");
        // Room 1 is full (2 of 2), room 2 has free seats (1 of 3), and room 3 has its last seat
        // free (1 of 2).
        OtherRoom(c, "1", 2, "bob", "carol");
        OtherRoom(c, "2", 3, "bob");
        OtherRoom(c, "3", 2, "dave");
        c.Do("click OnClickRoomSmall");
        c.UntilShown("Room 3");
        // Clicking a full room must neither open the waiting panel nor write a third seat.
        c.Do("click Room 1");
        c.Frames(10);
        Assert.False(Client.Shown("panelWaiting"));
        Assert.Null(c.Db("small/1/players/player2"));
        c.Do("click Room 2");
        c.UntilShown("pemain : 2");
        Assert.Equal("alice", c.Db("small/2/players/player1/username"));
        Assert.Equal("player1", Room.player);
        // The play button is hidden from a player who is not master.
        Assert.False(Client.Shown("OnClickStartGame"));
        // Leaving room 2 and then taking room 3's last seat deals the cards: statusbermain turns
        // "true" and the inroom scene loads.
        c.Do("click OnClickQuit", "click Room 3");
        c.Until(() => Engine.ActiveScene == "inroom");
        Assert.Equal("true", c.Db("small/3/statusbermain"));
        Assert.Equal("alice", c.Db("small/3/players/player1/username"));
    }

    // Job 11: bots fill the seats after 15 s, the play button deals and loads inroom; the last one out
    // removes the room.
    [Fact]
    public void WaitingRoomBotsAndPlay()
    {
        using var c = new Client();
        c.LogIn("alice");
        // The same count steps as in CreateRoom: 2 plus one gives a 3-seat room.
        c.Do("click OnClickRoomSmall", "click OnClickJumlah", "click OnClickPlus", "click OnClickCreateRoom");
        c.UntilShown("pemain : 1");
        // With one player of three, the play button is off.
        Assert.False(Client.Find<Button>("OnClickStartGame").interactable);
        // At 10 s no bot has come yet, and waiting up to 8 s more must fill the seats, which
        // places the fill between 10 and 18 s.
        c.Seconds(10);
        Assert.Null(c.Db("small/1/players/player1"));
        c.UntilShown("pemain : 3", 8);
        // The bot in seat player2 has the nickname BOT2.
        Assert.Equal("BOT2", c.Db("small/1/players/player2/nickname"));
        Assert.True(Client.Find<Button>("OnClickStartGame").interactable);
        c.Do("click OnClickStartGame");
        c.Until(() => Engine.ActiveScene == "inroom");
        // The own cards are listed up to Hand Card 6 with no Hand Card 7 line, and another hand
        // shows as 7 face-down cards.
        c.Until(() => c.Screen().Contains("Hand Card 6"));
        Assert.DoesNotContain("Hand Card 7:", c.Screen());
        Assert.Contains("7 cards face down", c.Screen());
        Assert.Equal("true", c.Db("small/1/statusbermain"));
    }

    [Fact]
    public void LastOneOutRemovesRoom()
    {
        using var c = new Client();
        c.LogIn("alice");
        // Room 5 already exists, yet the new room is still number 1, and leaving must delete only
        // that room.
        OtherRoom(c, "5", 2, "bob");
        c.Do("click OnClickRoomSmall", "click OnClickJumlah", "click OnClickCreateRoom");
        c.UntilShown("pemain : 1");
        Assert.NotNull(c.Db("small/1"));
        // Alice is the only player, so leaving removes small/1 entirely and closes the waiting
        // panel.
        c.Do("click OnClickQuit");
        c.Frames(5);
        Assert.Null(c.Db("small/1"));
        Assert.NotNull(c.Db("small/5"));
        Assert.False(Client.Shown("panelWaiting"));
    }
}

public class LobbyPanelTests
{
    // Job 12: money for gems through BeliDuit.php; buy is disabled when gems are short.
    [Fact]
    public void MoneyForGems()
    {
        using var c = new Client();
        c.LogIn("alice");
        // One plus step offers 1000 duit for 2 gems.
        c.Do("click ButtonPanelBeliDuit", "click DuitPlus");
        Assert.Equal("1000", Client.Find<Text>("duitText").text);
        Assert.Equal("2", Client.Find<Text>("gemText").text);
        // Back at the lowest step, the minus button turns off.
        c.Do("click DuitMin");
        Assert.False(Client.Find<Button>("DuitMin").interactable);
        // Five steps up would cost more gems than the 5 the login gave, so buy is disabled.
        c.Do("click DuitPlus", "click DuitPlus", "click DuitPlus", "click DuitPlus", "click DuitPlus");
        Assert.False(GameObject.Find("Lobby").GetComponent<BeliDuit>().buttonBuy.interactable);
        // Four steps down return to 1000 for 2, and the confirm text asks "2?".
        c.Do("click DuitMin", "click DuitMin", "click DuitMin", "click DuitMin", "click ConfirmPanel");
        Assert.Equal("2?", Client.Find<Text>("confirmGem").text);
        // With the confirm open, this close button leaves panelBeliDuit shown.
        c.Do("click ButtonClosePanelBeliDuit");
        Assert.True(Client.Shown("panelBeliDuit"));
        // Duit goes from 1000 + 1000 to 2000 and gems from 5 - 2 to 3, and two frames later the
        // lobby's gems line shows the new value.
        c.Do("click ButtonBuy");
        c.Until(() => User.duit == "2000");
        Assert.Equal("3", User.gems);
        c.Frames(2);
        Assert.Contains("gems: \"3\"", c.Screen());
        // With no confirm open, the same button closes the panel.
        c.Do("click ButtonClosePanelBeliDuit");
        Assert.False(Client.Shown("panelBeliDuit"));
    }

    // Job 13: shop and settings open and close, and neither opens over the other.
    [Fact]
    public void Panels()
    {
        using var c = new Client();
        c.LogIn("alice");
        // Setting is ignored while the shop is open.
        c.Do("click OnClickShop", "click OnClickSetting");
        Assert.True(Client.Shown("panelShop"));
        Assert.False(Client.Shown("panelSetting"));
        // Likewise, the shop and the money panel are ignored while settings are open.
        c.Do("click OnClickCloseShop", "click OnClickSetting", "click OnClickShop", "click ButtonPanelBeliDuit");
        Assert.False(Client.Shown("panelShop"));
        Assert.False(Client.Shown("panelBeliDuit"));
        c.Do("click OnClickCloseSetting", "click OnClickSocial");
        Assert.False(Client.Shown("panelSetting"));
        Assert.True(Client.Shown("panelSocial"));
    }

    // Jobs 14 and 15: mute toggles the check mark and the sound; about opens the studio page.
    [Fact]
    public void MuteAndAbout()
    {
        using var c = new Client();
        c.LogIn("alice");
        // Mute stores 1 under the mute pref, shows the check mark and sets the click sound's
        // volume to 0; a second click takes the mark away and restores volume 1.
        c.Do("click OnClickSetting", "click Mute");
        Assert.Equal(1, PlayerPrefs.GetInt("mute"));
        Assert.Contains("check:", c.Screen());
        Assert.Equal(0, Sound.instance.click.volume);
        c.Do("click Mute");
        Assert.DoesNotContain("check:", c.Screen());
        Assert.Equal(1, Sound.instance.click.volume);
        c.Do("click About");
        // About is seen only through the "open url" line the engine logs.
        Assert.Contains("open url: www.studio.example", c.Log);
    }

    // Job 16: a Facebook user changes the nickname; a taken or BOT one says so.
    [Fact]
    public void ChangeNickname()
    {
        using var c = new Client();
        // bob is registered only so that his name is taken.
        c.Form("Register.php", "usernamePost", "bob", "passwordPost", "pw");
        System.Environment.SetEnvironmentVariable("FB_USER_ID", "10001");
        c.Do("click FBlogin");
        c.Until(() => Engine.ActiveScene == "lobby");
        c.Frames(3);
        // BOT1 is refused at once, with no wait, so that check happens on the client; bob is
        // refused through the server, hence the Until.
        c.Do("click ButtonPanelChangeNickname", "type inputChangeNickname BOT1", "click ButtonNewNickname");
        Assert.Equal("Username Already Taken", Client.Find<Text>("nicknameMessage").text);
        c.Do("type inputChangeNickname bob", "click ButtonNewNickname");
        c.Until(() => Client.Find<Text>("nicknameMessage").text == "Nickname already taken");
        // After Budi is accepted, closing the message also closes the panel, and the change button
        // is gone.
        c.Do("click ButtonCloseNicknameTaken", "type inputChangeNickname Budi", "click ButtonNewNickname");
        c.Until(() => User.nickname == "Budi");
        c.Do("click ButtonCloseNicknameTaken");
        Assert.False(Client.Shown("panelChangeNickname"));
        Assert.False(Client.Shown("ButtonPanelChangeNickname"));
    }

    // Job 17: logout goes back to login with the remembered login off.
    [Fact]
    public void Logout()
    {
        using var c = new Client();
        c.LogIn("alice");
        c.Do("click ButtonPanelLogout", "click ButtonLogout");
        c.Until(() => Engine.ActiveScene == "login");
        // With the login pref at 0, restarting on the same prefs file stays on login, unlike
        // RememberedLoginLoadsLobby.
        Assert.Equal(0, PlayerPrefs.GetInt("login"));
        c.Restart("login");
        c.Frames(10);
        Assert.Equal("login", Engine.ActiveScene);
    }
}

public class SocialTests
{
    static void Friends(Client c)
    {
        c.Form("Register.php", "usernamePost", "bob", "passwordPost", "pw");
        c.Form("Register.php", "usernamePost", "carol", "passwordPost", "pw");
        // alice adds bob and carol adds alice, so alice's list holds a friend from each direction.
        c.LogIn("alice");
        c.Form("AddFriend.php", "usernamePost", "alice", "usernameFriend", "bob");
        c.Form("AddFriend.php", "usernamePost", "carol", "usernameFriend", "alice");
    }

    // Job 18: the friends come from FriendList.php, the first one selected.
    [Fact]
    public void FriendListShown()
    {
        using var c = new Client();
        Friends(c);
        c.Do("click OnClickSocial");
        c.UntilShown("Friend carol");
        Assert.Contains("Friend bob", c.Screen());
        // bob, first in the list, is selected as the chat partner.
        Assert.Equal("bob", Client.Find<Text>("chatRoomName").text);
        c.Do("click ButtonCloseSocial");
        Assert.False(Client.Shown("panelSocial"));
    }

    // Job 19: chat lines from the database; a Facebook user who changed the nickname sees own lines on
    // the right, the friend's new line appears live on the left; empty text sends nothing.
    [Fact]
    public void Chat()
    {
        using var c = new Client();
        c.Form("Register.php", "usernamePost", "carol", "passwordPost", "pw");
        // carol befriends the Facebook id 10001 before that user has ever logged in.
        c.Form("AddFriend.php", "usernamePost", "carol", "usernameFriend", "10001");
        System.Environment.SetEnvironmentVariable("FB_USER_ID", "10001");
        c.Do("click FBlogin");
        c.Until(() => Engine.ActiveScene == "lobby");
        c.Frames(3);
        c.Do("click ButtonPanelChangeNickname", "type inputChangeNickname Budi", "click ButtonNewNickname");
        c.Until(() => User.nickname == "Budi");
        c.Do("click ButtonCloseNicknameTaken", "click OnClickSocial");
        c.UntilShown("Friend carol");
        // An empty send must write nothing at chat/1/0.
        c.Do("click SendChat");
        Assert.Null(c.Db("chat/1/0"));
        c.Do("type sendChatText hello carol", "click SendChat");
        c.UntilShown("\"hello carol\" [right]");
        // The line is stored under the username 10001, not the new nickname Budi, yet it still
        // shows on the right.
        Assert.Equal("10001", c.Db("chat/1/0/from"));
        // A line written straight into the database, as carol's client would write it, must appear
        // live and on the left.
        c.Server.Set("chat/1/1/from", "carol");
        c.Server.Set("chat/1/1/message", "hi budi");
        c.UntilShown("\"hi budi\"");
        Assert.DoesNotContain("\"hi budi\" [right]", c.Screen());
    }

    // Job 20: delete friend asks first, calls DeleteFriend.php and rebuilds the list.
    [Fact]
    public void DeleteFriend()
    {
        using var c = new Client();
        Friends(c);
        c.Do("click OnClickSocial");
        c.UntilShown("Friend carol");
        c.Do("click ButtonPanelDeleteFriend");
        // The delete panel names the selected friend, bob.
        Assert.Equal("bob", Client.Find<Text>("deleteName").text);
        c.Do("click ButtonCancelDeleteFriend");
        Assert.False(Client.Shown("panelDeleteFriend"));
        c.Do("click ButtonPanelDeleteFriend", "click ButtonDeleteFriend");
        c.Until(() => !c.Screen().Contains("Friend bob"));
        Assert.Contains("Friend carol", c.Screen());
        // CheckFriend.php answers the string "false" once the friendship is gone.
        Assert.Equal("false", c.Form("CheckFriend.php", "usernamePost", "alice", "usernameFriend", "bob"));
    }
}
