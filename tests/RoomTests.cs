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
            var seat = new Dictionary<string, object>
            {
                { "hand", "0" }, { "username", others[i] }, { "nickname", others[i] == "BOT" ? "BOT" + (i + 1) : others[i] },
                { "duit", "1000" }, { "counting", "false" }, { "win", "null" },
                { "placeCard", new Dictionary<string, object> { { "lambang", "-1" }, { "angka", "-1" } } },
                { "quit", new Dictionary<string, object> { { "onQuit", "false" }, { "count", "0" } } }
            };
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
