using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public static class InRoom
{
    // Alice creates a 4-seat small room; the others sit as their clients (or AIenter, for "BOT") would
    // write them; alice deals and the game opens.
    public static Client Game(params string[] others)
    {
        var c = new Client();
        c.LogIn("alice");
        c.Do("click OnClickRoomSmall", "click OnClickJumlah", "click OnClickPlus", "click OnClickPlus", "click OnClickCreateRoom");
        c.UntilShown("pemain : 1");
        for (int i = 0; i < others.Length; i++)
        {
            var seat = LobbyTests.Seat(others[i], others[i] == "BOT" ? "BOT" + (i + 1) : others[i]);
            c.Server.Set("small/1/players/player" + (i + 1), seat);
        }
        c.UntilShown("pemain : " + (others.Length + 1));
        c.Do("click OnClickStartGame");
        c.Until(() => Engine.ActiveScene == "inroom");
        c.UntilShown("Hand Card 6");
        return c;
    }

    // Sets a seat's hand: the cards given (lambang, angka pairs), then empty slots.
    public static void Hand(Client c, string player, params int[] cards)
    {
        var hand = new Dictionary<string, object>();
        for (int i = 0; i < 54; i++)
        {
            bool dealt = i * 2 < cards.Length;
            hand[i.ToString()] = new Dictionary<string, object>
            {
                { "lambang", dealt ? cards[i * 2] : -1 }, { "angka", dealt ? cards[i * 2 + 1] : -1 }, { "able", "false" }
            };
        }
        c.Server.Set("small/1/players/" + player + "/hand", hand);
    }

    public static Dictionary<string, object> Card(int lambang, int angka)
    {
        return new Dictionary<string, object> { { "lambang", lambang }, { "angka", angka } };
    }

    public static int Count(Client c, string player)
    {
        return Enumerable.Range(0, 54).Count(i => c.Db("small/1/players/" + player + "/hand/" + i + "/lambang")?.ToString() != "-1");
    }

    // Runs a call on the main loop, as a script would make it, and lets its writes land.
    public static void Run(Client c, System.Action call, int frames = 5)
    {
        Engine.Enqueue(call);
        c.Frames(frames);
    }

    // Makes it player0's turn on the given led suit, the table as written, and lets the scripts read it.
    public static void Turn0(Client c, int currentType, int maxNumb)
    {
        c.Server.Set("small/1/currentType", currentType);
        c.Server.Set("small/1/maxNumb", maxNumb);
        c.Server.Set("small/1/currentPlayer", "player0");
        c.Frames(3);
        InRoom.Run(c, () => Turn.instance.fbaseData.GetData());
        InRoom.Run(c, () => Turn.instance.fbaseCard.CardAble(InRoom.Snapshot(), "player0", currentType, maxNumb));
    }

    public static DataSnapshot Snapshot()
    {
        return FirebaseDatabase.DefaultInstance.GetReference("small").GetValueAsync().Result;
    }
}

public class PlayTests
{
    // Job 22: own hand face up, others face down; a tap lays a playable card, the turn passes, and
    // when all have laid, the highest of the led suit leads.
    [Fact]
    public void PlayACard()
    {
        using var c = InRoom.Game("bob");
        string screen = c.Screen();
        Assert.Contains("7 cards face down", screen);
        Assert.DoesNotContain("(dimmed)", screen);
        InRoom.Hand(c, "player0", 2, 3, 2, 9, 1, 4);
        InRoom.Hand(c, "player1", 2, 5, 3, 3);
        c.Frames(3);
        InRoom.Run(c, () => Turn.instance.fbaseCard.CardAble(InRoom.Snapshot(), "player0", 6, 0));
        c.Do("tap Hand Card 0");
        c.Until(() => "player1".Equals(c.Db("small/1/currentPlayer")));
        Assert.Equal(2, InRoom.Count(c, "player0"));
        Assert.Equal(2L, c.Db("small/1/players/player0/placeCard/lambang"));
        Assert.Equal(2L, c.Db("small/1/currentType"));
        Assert.Equal("true", c.Db("small/1/players/player1/hand/0/able"));
        Assert.Equal("false", c.Db("small/1/players/player1/hand/1/able"));
        c.UntilShown("Place0: [card] HEARTS 3");
        Assert.Contains("Hand Card 0: [card] HEARTS 9 (dimmed)", c.Screen());
        c.Do("tap Hand Card 0");
        c.Frames(5);
        Assert.Equal(2, InRoom.Count(c, "player0"));
        // bob lays HEARTS 5 (the highest), as his client would.
        InRoom.Run(c, () => Turn.instance.fbaseCard.FbaseRemoveHand(0, "player1"), 30);
        c.Until(() => "player1".Equals(c.Db("small/1/currentPlayer")) && "0".Equals(c.Db("small/1/place")));
        Assert.Equal("6", c.Db("small/1/currentType").ToString());
        Assert.Equal("true", c.Db("small/1/players/player1/hand/0/able"));
    }
}

public class TurnTests
{
    // Job 23: with nothing playable the deck lights up; clicking it draws until the led suit comes,
    // which is laid, and the rest go to the hand.
    [Fact]
    public void DrawUntilLedSuit()
    {
        using var c = InRoom.Game("bob");
        InRoom.Hand(c, "player0", 1, 4, 1, 5);
        c.Server.Set("small/1/deck", new Dictionary<string, object> { { "14", InRoom.Card(3, 2) }, { "15", InRoom.Card(2, 7) }, { "16", InRoom.Card(0, 1) } });
        InRoom.Turn0(c, 2, 5);
        c.UntilShown("deckHighlight");
        c.Do("click Deck");
        c.Until(() => 2L.Equals(c.Db("small/1/players/player0/placeCard/lambang")));
        Assert.Equal(7L, c.Db("small/1/players/player0/placeCard/angka"));
        Assert.Equal(3, InRoom.Count(c, "player0"));
        Assert.Equal(3L, c.Db("small/1/players/player0/hand/2/lambang"));
        Assert.NotNull(c.Db("small/1/deck/16"));
    }

    // FbaseDraw and FbaseCangkul: an exhausted deck makes the player take the table, and lay nothing.
    [Fact]
    public void ExhaustedDeckTakesTable()
    {
        using var c = InRoom.Game("bob");
        InRoom.Hand(c, "player0", 1, 4);
        c.Server.Set("small/1/deck", new Dictionary<string, object> { { "53", InRoom.Card(3, 2) } });
        c.Server.Set("small/1/players/player1/placeCard", InRoom.Card(2, 9));
        c.Server.Set("small/1/place/0", InRoom.Card(2, 9));
        c.Server.Set("small/1/maxPlayer", "player1");
        InRoom.Turn0(c, 2, 9);
        c.Do("click Deck");
        c.Until(() => InRoom.Count(c, "player0") == 3);
        Assert.Equal(3L, c.Db("small/1/players/player0/hand/1/lambang"));
        Assert.Equal(2L, c.Db("small/1/players/player0/hand/2/lambang"));
        Assert.Equal(-1L, c.Db("small/1/players/player1/placeCard/lambang"));
        c.Until(() => "player1".Equals(c.Db("small/1/currentPlayer")) && "6".Equals(c.Db("small/1/currentType")?.ToString()));
        c.Server.Set("small/1/cangkul", null);
        c.Frames(5);
        Assert.DoesNotContain(c.Log, l => l.Contains("at Sync."));
    }

    // Job 24: the turn clock shows on the seat; when it runs out the move is made (AutoBuang); a bot
    // plays after a second.
    [Fact]
    public void TimerAndBots()
    {
        using var c = InRoom.Game("BOT");
        InRoom.Hand(c, "player0", 2, 3, 2, 4);
        InRoom.Hand(c, "player1", 2, 5, 3, 3, 3, 4);
        InRoom.Turn0(c, 6, 0);
        c.UntilShown("stopwatch0: \"");
        c.Seconds(4);
        Assert.Equal(2, InRoom.Count(c, "player0"));
        c.Until(() => InRoom.Count(c, "player0") == 1, 6);
        c.Until(() => InRoom.Count(c, "player1") <= 2, 4);
    }

    // Job 25: an empty hand wins; with two left the other loses and the game ends; money and wins change.
    [Fact]
    public void WinAndLose()
    {
        using var c = InRoom.Game("bob");
        c.Form("Register.php", "usernamePost", "bob", "passwordPost", "pw");
        InRoom.Hand(c, "player0", 2, 3);
        InRoom.Hand(c, "player1", 2, 5, 3, 3);
        InRoom.Turn0(c, 6, 0);
        c.Do("tap Hand Card 0");
        c.Until(() => Client.Shown("panelMenang"));
        Assert.Equal("true", c.Db("small/1/players/player0/win"));
        Assert.Equal("false", c.Db("small/1/players/player1/win"));
        Assert.Equal("true", c.Db("small/1/endGame"));
        c.UntilShown("duit0: \"1100\"");
        Assert.Equal("ok;alice;alice;1100;1;0;5", c.Form("Login.php", "usernamePost", "alice", "passwordPost", "pw"));
        Assert.Equal("ok;bob;bob;900;0;1;5", c.Form("Login.php", "usernamePost", "bob", "passwordPost", "pw"));
        c.Until(() => Client.Shown("panelImageRematch"));
    }

    // Job 26: quitting the game loses it and goes to the lobby; cancel closes the menu.
    [Fact]
    public void QuitFromGame()
    {
        using var c = InRoom.Game("bob");
        c.Do("click OnClickQuitMenu");
        Assert.True(Client.Shown("panelQuit"));
        c.Do("click OnClickCancel");
        Assert.False(Client.Shown("panelQuit"));
        c.Do("key escape", "click OnClickQuitFromGame");
        c.Until(() => Engine.ActiveScene == "lobby");
        Assert.Equal("false", c.Db("small/1/players/player0/win"));
        Assert.Equal("true", c.Db("small/1/players/player1/win"));
        Assert.Equal("ok;alice;alice;900;0;1;5", c.Form("Login.php", "usernamePost", "alice", "passwordPost", "pw"));
    }

    // Job 25: a money update that can't reach the server leaves the seat's duit as it was.
    [Fact]
    public void MoneyKeptWhenServerDown()
    {
        using var c = InRoom.Game("bob");
        InRoom.Hand(c, "player0", 2, 3);
        InRoom.Turn0(c, 6, 0);
        System.Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:1/");
        c.Do("tap Hand Card 0");
        c.Until(() => Client.Shown("panelMenang"));
        c.Frames(10);
        Assert.Equal("1000", c.Db("small/1/players/player0/duit"));
        Assert.Equal("1000", User.duit);
    }

    // Job 26: pausing marks the seat away and hands the count on; an away seat is played for once,
    // then put out at its second miss.
    [Fact]
    public void AwaySeat()
    {
        using var c = InRoom.Game("bob", "carol");
        c.Do("pause");
        Assert.Equal("true", c.Db("small/1/players/player0/quit/onQuit"));
        Assert.Equal("false", c.Db("small/1/players/player0/counting"));
        Assert.Contains("true", new[] { c.Db("small/1/players/player1/counting"), c.Db("small/1/players/player2/counting") });
        c.Do("resume");
        Assert.Equal("false", c.Db("small/1/players/player0/quit/onQuit"));
    }

    [Fact]
    public void AwaySeatIsPutOutAtSecondMiss()
    {
        using var c = InRoom.Game("bob", "BOT");
        InRoom.Hand(c, "player0", 2, 3, 2, 4, 2, 6);
        InRoom.Hand(c, "player1", 2, 5, 2, 7, 2, 8);
        InRoom.Hand(c, "player2", 3, 5, 3, 7, 3, 8);
        c.Server.Set("small/1/players/player1/quit/onQuit", "true");
        InRoom.Turn0(c, 6, 0);
        c.Do("tap Hand Card 0");
        c.Until(() => "1".Equals(c.Db("small/1/players/player1/quit/count")), 12);
        Assert.Equal(2, InRoom.Count(c, "player1"));
        c.Until(() => "false".Equals(c.Db("small/1/players/player1/win")), 60);
        Assert.Equal("2", c.Db("small/1/players/player1/quit/count"));
        Assert.Equal(0, InRoom.Count(c, "player1"));
    }
}

public class AfterGameTests
{
    // Job 27: both choose rematch; at the end of the rematch clock both are seated again and dealt.
    [Fact]
    public void Rematch()
    {
        using var c = InRoom.Game("bob");
        InRoom.Hand(c, "player0", 2, 3);
        InRoom.Hand(c, "player1", 2, 5, 3, 3);
        InRoom.Turn0(c, 6, 0);
        c.Do("tap Hand Card 0");
        c.Until(() => Client.Shown("panelMenang"));
        c.Do("click OnClickRematch");
        c.Until(() => "alice".Equals(c.Db("small/1/rematch/players/player0/username")));
        c.Server.Set("small/1/rematch/players/player1", new Dictionary<string, object> { { "username", "bob" }, { "nickname", "bob" }, { "duit", "900" } });
        c.UntilShown("stopwatchRematch");
        c.Until(() => "true".Equals(c.Db("small/1/rematch/startRematch")), 30);
        c.Until(() => Engine.ActiveScene == "inroom" && c.Screen().Contains("Hand Card 6"));
        Assert.Equal("bob", c.Db("small/1/players/player1/username"));
        Assert.Equal("null", c.Db("small/1/players/player1/win"));
        Assert.Null(c.Db("small/1/rematch/players"));
        Assert.Equal(7, InRoom.Count(c, "player1"));
        Assert.Equal("player0", Room.player);
    }

    // Job 27: leaving after the game goes to the lobby.
    [Fact]
    public void LeaveAfterGame()
    {
        using var c = InRoom.Game("bob");
        InRoom.Hand(c, "player0", 2, 3);
        InRoom.Turn0(c, 6, 0);
        c.Do("tap Hand Card 0");
        c.Until(() => Client.Shown("panelMenang"));
        c.Do("click OnClickKeluar");
        c.Until(() => Engine.ActiveScene == "lobby");
        Assert.Equal(1L, c.Db("small/1/rematch/refuse"));
        c.Do("click OnClickRoomSmall");
        c.Server.Set("small/1/rematch/startRematch", "true");
        c.Frames(5);
        Assert.True(Client.Shown("PanelRoomList"));
    }

    // Job 28: another human's seat offers add friend unless already friends; cancel, then add.
    [Fact]
    public void AddFriend()
    {
        using var c = InRoom.Game("bob", "carol");
        c.Form("AddFriend.php", "usernamePost", "carol", "usernameFriend", "alice");
        InRoom.Run(c, () => UnityEngine.SceneManagement.SceneManager.LoadScene("inroom"));
        c.UntilShown("AddFriend1");
        Assert.DoesNotContain("AddFriend2", c.Screen());
        c.Do("click AddFriend1");
        Assert.Equal("Add bob As Friend ?", Client.Find<Text>("addFriendText").text);
        c.Do("click ButtonCancelAddFriend", "click AddFriend1", "click ButtonAddFriend");
        Assert.False(Client.Shown("panelAddFriend"));
        Assert.False(Client.Shown("AddFriend1"));
        Assert.Equal("true", c.Form("CheckFriend.php", "usernamePost", "alice", "usernameFriend", "bob"));
    }

    // Job 21: a client that starts again while its game runs is taken back to it.
    [Fact]
    public void BackToRoom()
    {
        using var c = InRoom.Game("bob");
        c.Restart("login");
        c.Until(() => Engine.ActiveScene == "inroom");
        Assert.Equal("player0", Room.player);
        Assert.Equal("1", Room.number);
        c.UntilShown("Hand Card 6");
    }

    // Job 29: the Facebook Pay menu answers unpaid.
    [Fact]
    public void PayIsRefused()
    {
        using var c = new Client("pay");
        c.Do("type Product sword", "click Call Pay");
        c.UntilShown("Result: Error: payment not completed: sword");
    }
}
