/*
 * Writes room state to the database under <type>/<number>. SetPlayerData seats this player and
 * then has EnterRoom refresh using the room's totalPlayer. SetData deals for everyone seated and
 * marks the room as started. SetPlayerRematchData moves rematching players into seats player0
 * onward before dealing. SetSeat and Deal are shared by these paths, and the room's type and
 * number come from Room's static fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
using Firebase.Extensions;

public class SettingData : MonoBehaviour
{
    public static SettingData instance;
    // jumlah kartu awal tiap pemain, sama dengan CardModel.bagiPlayer
    public int bagiPlayer = 7;
    private DatabaseReference reference;
    private EnterRoom enterRoom;

    void Awake()
    {
        // The last SettingData to wake becomes the shared instance, which RoomList calls through.
        instance = this;
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://card-game-db.example/");
        reference = FirebaseDatabase.DefaultInstance.RootReference;
        // EnterRoom is looked up on the same object, which in the lobby scene also carries
        // EnterRoom.
        enterRoom = GetComponent<EnterRoom>();
    }

    //menulis data pemain ini ke kursinya lalu membuka ruang tunggu
    public void SetPlayerData(string type, string number)
    {
        // The seat write is started and not awaited before the room is read below.
        SetSeat(reference.Child(type).Child(number).Child("players").Child(Room.player), User.username, User.nickname, User.duit);
        FirebaseDatabase.DefaultInstance
            .GetReference(type)
            .GetValueAsync().ContinueWithOnMainThread(task =>
            {
                if (task.IsFaulted)
                {
                    print("EROR");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    // The room's totalPlayer becomes EnterRoom's player limit before
                    // SetValueChange is called.
                    enterRoom.maxPemain = int.Parse(snapshot.Child(number).Child("totalPlayer").Value.ToString());
                    enterRoom.SetValueChange();
                }
            });
    }

    //membagikan kartu untuk semua kursi lalu memulai game
    public void SetData()
    {
        FirebaseDatabase.DefaultInstance
            .GetReference(Room.type)
            .GetValueAsync().ContinueWithOnMainThread(task =>
            {
                if (task.IsFaulted)
                {
                    print("EROR");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    // The number of seat entries under players decides how many hands Deal writes.
                    int pemain = int.Parse(snapshot.Child(Room.number).Child("players").ChildrenCount.ToString());
                    Deal(pemain);
                    // startGame and statusbermain are written only after the deal writes have been
                    // issued.
                    reference.Child(Room.type).Child(Room.number).Child("startGame").SetValueAsync("true");
                    reference.Child(Room.type).Child(Room.number).Child("statusbermain").SetValueAsync("true");
                }
            });
    }

    //memindahkan pemain yang rematch ke kursi baru lalu membagikan kartu
    public void SetPlayerRematchData(int jumlahRematch)
    {
        FirebaseDatabase.DefaultInstance
            .GetReference(Room.type)
            .GetValueAsync().ContinueWithOnMainThread(task =>
            {
                if (task.IsFaulted)
                {
                    print("EROR");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot rematch = task.Result.Child(Room.number).Child("rematch").Child("players");
                    for (int i = 0; i < jumlahRematch; i++)
                    {
                        DataSnapshot player = rematch.Child("player" + i);
                        // The rematch entry i is copied into seat "player" + i, so rematching
                        // players fill seats 0 to jumlahRematch-1.
                        SetSeat(reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i),
                            player.Child("username").Value.ToString(), player.Child("nickname").Value.ToString(),
                            player.Child("duit").Value.ToString());
                    }
                    reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").RemoveValueAsync();
                    Deal(jumlahRematch);
                    reference.Child(Room.type).Child(Room.number).Child("rematch").Child("startRematch").SetValueAsync("true");
                }
            });
    }

    /// <summary>
    /// Replaces a seat's whole entry with fresh values. Its placeCard is the (-1, -1) pair that
    /// Deal uses for empty hand slots, and its hand is "0" until Deal writes one.
    /// </summary>
    void SetSeat(DatabaseReference seat, string username, string nickname, string duit)
    {
        seat.SetValueAsync(new Dictionary<string, object>
        {
            { "hand", "0" },
            { "placeCard", Card(-1, -1) },
            { "username", username },
            { "nickname", nickname },
            { "duit", duit },
            { "quit", new Dictionary<string, object> { { "onQuit", "false" }, { "count", "0" } } },
            { "counting", "false" },
            { "win", "null" }
        });
    }

    /// <summary>
    /// Builds a 54-card set: 4 lambang × 13 angka, plus (4, 15) and (5, 15). It shuffles the set,
    /// writes each hand as 54 slots, puts the rest in the deck and resets the room's turn fields.
    /// </summary>
    void Deal(int pemain)
    {
        List<int[]> cards = new List<int[]>();
        for (int lambang = 0; lambang < 4; lambang++)
        {
            for (int angka = 0; angka < 13; angka++)
            {
                cards.Add(new int[] { lambang, angka });
            }
        }
        cards.Add(new int[] { 4, 15 });
        cards.Add(new int[] { 5, 15 });
        //kocok kartu
        for (int i = cards.Count - 1; i > 0; i--)
        {
            // UnityEngine.Random.Range with ints excludes its maximum, so j runs from 0 to i.
            // Swapping from the end down gives a Fisher–Yates shuffle.
            int j = Random.Range(0, i + 1);
            int[] temp = cards[i];
            cards[i] = cards[j];
            cards[j] = temp;
        }

        DatabaseReference room = reference.Child(Room.type).Child(Room.number);
        int k = 0;
        for (int p = 0; p < pemain; p++)
        {
            Dictionary<string, object> hand = new Dictionary<string, object>();
            for (int i = 0; i < 54; i++)
            {
                // Slots below bagiPlayer take the next shuffled card and advance k; the rest are
                // (-1, -1). With 4 players and 7 cards each, k ends at 28.
                Dictionary<string, object> card = i < bagiPlayer ? Card(cards[k][0], cards[k++][1]) : Card(-1, -1);
                // Only player0's dealt cards are marked able, matching currentPlayer being set to
                // player0 below.
                card["able"] = i < bagiPlayer && p == 0 ? "true" : "false";
                hand[i.ToString()] = card;
            }
            room.Child("players").Child("player" + p).Child("hand").SetValueAsync(hand);
        }
        Dictionary<string, object> deck = new Dictionary<string, object>();
        // The deck keeps each remaining card under its shuffled index. In the example above, keys
        // 28 to 53 hold 26 cards.
        for (; k < 54; k++)
        {
            deck[k.ToString()] = Card(cards[k][0], cards[k][1]);
        }
        room.Child("deck").SetValueAsync(deck);
        room.Child("cangkul").SetValueAsync(new Dictionary<string, object> { { "0", Card(-1, -1) } });
        room.Child("currentPlayer").SetValueAsync("player0");
        room.Child("currentType").SetValueAsync(6);
        room.Child("maxNumb").SetValueAsync(0);
        room.Child("maxPlayer").SetValueAsync("player0");
        room.Child("place").SetValueAsync("0");
        room.Child("onCangkul").SetValueAsync("false");
        room.Child("next").SetValueAsync("false");
        room.Child("stopTimer").SetValueAsync("false");
        room.Child("time").SetValueAsync(0);
        room.Child("endGame").SetValueAsync("false");
        room.Child("totalPlayer").SetValueAsync(pemain);
        room.Child("rematch").Child("time").SetValueAsync(0);
        room.Child("rematch").Child("refuse").SetValueAsync(0);
    }

    Dictionary<string, object> Card(int lambang, int angka)
    {
        return new Dictionary<string, object> { { "lambang", lambang }, { "angka", angka } };
    }
}
