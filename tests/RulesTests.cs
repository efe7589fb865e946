/*
 * Checks the card rules by writing hands and table state straight to the room's database, running
 * the game's card scripts on the main loop through InRoom, and reading back the paths those
 * scripts write. Each test opens a fresh game from alice's client with one or two other seats,
 * then overwrites the dealt hands so every outcome is fixed. Order matters: hands and turn values
 * are written, frames pass so the scripts can read them, and only then is a rule call run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// Returns the "able" flag that CardAble writes for one hand slot of a seat.
    /// </summary>
    static string Able(Client c, string player, int slot)
    {
        return (string)c.Db("small/1/players/" + player + "/hand/" + slot + "/able");
    }

    // CardAble: the led suit, any suit on 6, jokers only while maxNumb is under 15, never an empty slot;
    // onCangkul is "true" only when nothing is playable.
    [Fact]
    public void CardAble()
    {
        using var c = InRoom.Game("bob");
        InRoom.Hand(c, "player1", 2, 5, 3, 3, 4, 15);
        c.Frames(3);
        // Hand is HEARTS 5, suit 3 card 3, joker (suit 4, 15), then an empty slot; with suit 2 led
        // and maxNumb 9, the suit-2 card and the joker are playable.
        InRoom.Run(c, () => Turn.instance.fbaseCard.CardAble(InRoom.Snapshot(), "player1", 2, 9));
        Assert.Equal(new[] { "true", "false", "true", "false" }, Enumerable.Range(0, 4).Select(i => Able(c, "player1", i)));
        Assert.Equal("false", c.Db("small/1/onCangkul"));
        // Led suit 6 accepts every suit, so all three cards light, but the empty slot stays false.
        InRoom.Run(c, () => Turn.instance.fbaseCard.CardAble(InRoom.Snapshot(), "player1", 6, 0));
        Assert.Equal(new[] { "true", "true", "true", "false" }, Enumerable.Range(0, 4).Select(i => Able(c, "player1", i)));
        // Suit 1 is led and no card matches it, and maxNumb 15 is not under 15, so the joker is
        // barred too; with nothing playable onCangkul becomes "true".
        InRoom.Run(c, () => Turn.instance.fbaseCard.CardAble(InRoom.Snapshot(), "player1", 1, 15));
        Assert.Equal(new[] { "false", "false", "false" }, Enumerable.Range(0, 3).Select(i => Able(c, "player1", i)));
        Assert.Equal("true", c.Db("small/1/onCangkul"));
    }

    // FbaseRemoveHand shifts the later cards down and empties the old last slot; FbaseBuang lays the card
    // and keeps the highest as maxNumb and maxPlayer.
    [Fact]
    public void RemoveHandAndBuang()
    {
        using var c = InRoom.Game("bob", "carol");
        InRoom.Hand(c, "player0", 2, 3, 2, 9, 1, 4, 0, 7);
        InRoom.Turn0(c, 2, 5);
        // maxPlayer is written after Turn0 has already loaded the table, so GetData runs again to
        // pick it up.
        c.Server.Set("small/1/maxPlayer", "player2");
        InRoom.Run(c, () => Turn.instance.fbaseData.GetData());
        InRoom.Run(c, () => Turn.instance.fbaseCard.FbaseRemoveHand(1, "player0"), 10);
        // Removing slot 1 (suit 2, card 9) from 2/3, 2/9, 1/4, 0/7 shifts the last two cards down
        // a slot, giving suits 2, 1, 0, -1.
        Assert.Equal(new[] { "2", "1", "0", "-1" }, Enumerable.Range(0, 4).Select(i => c.Db("small/1/players/player0/hand/" + i + "/lambang").ToString()));
        Assert.Equal(7L, c.Db("small/1/players/player0/hand/2/angka"));
        // 9 beats the led maxNumb of 5, so player0 becomes maxPlayer.
        Assert.Equal(9L, c.Db("small/1/maxNumb"));
        Assert.Equal("player0", c.Db("small/1/maxPlayer"));
        Assert.Equal("player1", c.Db("small/1/currentPlayer"));
        Assert.Equal(9L, c.Db("small/1/place/0/angka"));
    }

    [Fact]
    public void LowerCardKeepsMax()
    {
        using var c = InRoom.Game("bob", "carol");
        InRoom.Hand(c, "player0", 2, 3, 2, 9);
        c.Server.Set("small/1/maxPlayer", "player2");
        InRoom.Turn0(c, 2, 5);
        InRoom.Run(c, () => Turn.instance.fbaseCard.FbaseRemoveHand(0, "player0"), 10);
        // Laying 3 under maxNumb 5 leaves both maxNumb and maxPlayer unchanged.
        Assert.Equal(5L, c.Db("small/1/maxNumb"));
        Assert.Equal("player2", c.Db("small/1/maxPlayer"));
    }

    // FbaseBuang ends the round when every player has laid: the highest leads with any suit.
    [Fact]
    public void RoundEndsAtTotalPlayer()
    {
        using var c = InRoom.Game("bob");
        InRoom.Hand(c, "player0", 2, 3, 2, 9);
        c.Server.Set("small/1/players/player1/placeCard", InRoom.Card(2, 11));
        c.Server.Set("small/1/place/0", InRoom.Card(2, 11));
        c.Server.Set("small/1/maxPlayer", "player1");
        InRoom.Turn0(c, 2, 11);
        // With two seats and player1 already on the table with 11, player0's 3 completes the
        // round, so player1 leads, the table resets to "0", and player0's placeCard is emptied.
        InRoom.Run(c, () => Turn.instance.fbaseCard.FbaseRemoveHand(0, "player0"), 30);
        Assert.Equal("player1", c.Db("small/1/currentPlayer"));
        Assert.Equal("6", c.Db("small/1/currentType").ToString());
        Assert.Equal("0", c.Db("small/1/place"));
        Assert.Equal(-1L, c.Db("small/1/players/player0/placeCard/lambang"));
    }

    // NextMove passes over seats that have finished.
    [Fact]
    public void NextMoveSkipsFinishedSeats()
    {
        using var c = InRoom.Game("bob", "carol");
        // A seat marked as a winner is passed over, so the turn goes from player0 to player2.
        c.Server.Set("small/1/players/player1/win", "true");
        InRoom.Hand(c, "player0", 2, 3, 2, 9);
        InRoom.Turn0(c, 6, 0);
        InRoom.Run(c, () => Turn.instance.fbaseCard.FbaseRemoveHand(0, "player0"), 10);
        Assert.Equal("player2", c.Db("small/1/currentPlayer"));
    }

    // WinOrLose: with three left a winner ends nobody else's game; with two left the other loses.
    [Fact]
    public void WinOrLoseWithThreeLeft()
    {
        using var c = InRoom.Game("bob", "carol");
        InRoom.Hand(c, "player0", 2, 3);
        InRoom.Turn0(c, 6, 0);
        // Laying the only card empties player0's hand; the two seats left keep playing, so their
        // win stays "null".
        c.Do("tap Hand Card 0");
        c.Until(() => "true".Equals(c.Db("small/1/players/player0/win")));
        c.Frames(10);
        Assert.Equal("null", c.Db("small/1/players/player1/win"));
        Assert.Equal("null", c.Db("small/1/players/player2/win"));
        Assert.Equal("false", c.Db("small/1/endGame"));
    }

    // SettingData's deal: 54 distinct cards, 7 in each hand, the rest in the deck after them.
    [Fact]
    public void Deal()
    {
        using var c = InRoom.Game("bob", "BOT");
        var cards = new List<(long, long)>();
        for (int p = 0; p < 3; p++)
        {
            for (int i = 0; i < 54; i++)
            {
                long lambang = (long)c.Db("small/1/players/player" + p + "/hand/" + i + "/lambang");
                Assert.Equal(i < 7, lambang != -1);
                if (i < 7) cards.Add((lambang, (long)c.Db("small/1/players/player" + p + "/hand/" + i + "/angka")));
            }
        }
        Assert.Null(c.Db("small/1/deck/20"));
        // Seven cards in each of three hands use 21 cards, so the deck starts at index 21 and
        // holds 33 cards: 54 in all.
        for (int k = 21; k < 54; k++) cards.Add(((long)c.Db("small/1/deck/" + k + "/lambang"), (long)c.Db("small/1/deck/" + k + "/angka")));
        Assert.Equal(54, cards.Distinct().Count());
        // Two jokers (suit 4 or higher, card 15) plus four suits of cards 0 to 12 make the 54
        // distinct cards.
        Assert.Equal(2, cards.Count(x => x.Item2 == 15 && x.Item1 >= 4));
        Assert.All(cards.Where(x => x.Item1 < 4), x => Assert.InRange(x.Item2, 0, 12));
        Assert.Equal(3L, c.Db("small/1/totalPlayer"));
    }
}
