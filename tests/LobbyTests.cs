using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    static Dictionary<string, object> Seat(string username)
    {
        return new Dictionary<string, object>
        {
            { "username", username }, { "nickname", username }, { "duit", "1000" }, { "win", "null" }, { "counting", "false" },
            { "placeCard", new Dictionary<string, object> { { "lambang", "-1" }, { "angka", "-1" } } },
            { "quit", new Dictionary<string, object> { { "onQuit", "false" }, { "count", "0" } } }
        };
    }

    // A room written as another client's FireBasePlayer and SettingData would write it.
    public static void OtherRoom(Client c, string number, int totalPlayer, params string[] players)
    {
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
        OtherRoom(c, "1", 2, "bob");
        c.Do("click OnClickRoomSmall");
        c.UntilShown("Room 1");
        OtherRoom(c, "2", 3, "carol");
        c.UntilShown("Room 2");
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
        c.Do("click OnClickRoomSmall", "click OnClickJumlah", "click OnClickPlus", "click OnClickPlus");
        Assert.Equal("4", Client.Find<Text>("jumlahText").text);
        Assert.False(Client.Shown("OnClickPlus"));
        c.Do("click OnClickMin", "click OnClickMin");
        Assert.Equal("2", Client.Find<Text>("jumlahText").text);
        Assert.False(Client.Shown("OnClickMin"));
        c.Do("click OnClickPlus", "click OnClickCreateRoom");
        c.UntilShown("pemain : 1");
        Assert.Equal(3L, c.Db("small/1/totalPlayer"));
        Assert.Equal(100L, c.Db("small/1/taruhan"));
        Assert.Equal("alice", c.Db("small/1/players/player0/username"));
        Assert.Equal("player0", Room.player);
    }

    // Job 10: a row joins its room at the next seat; a full room is not joined.
    [Fact]
    public void JoinRoom()
    {
        using var c = new Client();
        c.LogIn("alice");
        OtherRoom(c, "1", 2, "bob", "carol");
        OtherRoom(c, "2", 2, "bob");
        c.Do("click OnClickRoomSmall");
        c.UntilShown("Room 2");
        c.Do("click Room 1");
        c.Frames(10);
        Assert.False(Client.Shown("panelWaiting"));
        Assert.Null(c.Db("small/1/players/player2"));
        c.Do("click Room 2");
        c.UntilShown("pemain : 2");
        Assert.Equal("alice", c.Db("small/2/players/player1/username"));
        Assert.Equal("player1", Room.player);
        Assert.False(Client.Shown("OnClickStartGame"));
    }

    // Job 11: bots fill the seats after 15 s, the play button deals and loads inroom; the last one out
    // removes the room.
    [Fact]
    public void WaitingRoomBotsAndPlay()
    {
        using var c = new Client();
        c.LogIn("alice");
        c.Do("click OnClickRoomSmall", "click OnClickJumlah", "click OnClickPlus", "click OnClickCreateRoom");
        c.UntilShown("pemain : 1");
        Assert.False(Client.Find<Button>("OnClickStartGame").interactable);
        c.Seconds(10);
        Assert.Null(c.Db("small/1/players/player1"));
        c.UntilShown("pemain : 3", 8);
        Assert.Equal("BOT2", c.Db("small/1/players/player2/nickname"));
        Assert.True(Client.Find<Button>("OnClickStartGame").interactable);
        c.Do("click OnClickStartGame");
        c.Until(() => Engine.ActiveScene == "inroom");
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
        OtherRoom(c, "5", 2, "bob");
        c.Do("click OnClickRoomSmall", "click OnClickJumlah", "click OnClickCreateRoom");
        c.UntilShown("pemain : 1");
        Assert.NotNull(c.Db("small/1"));
        c.Do("click OnClickQuit");
        c.Frames(5);
        Assert.Null(c.Db("small/1"));
        Assert.NotNull(c.Db("small/5"));
        Assert.False(Client.Shown("panelWaiting"));
    }
}
