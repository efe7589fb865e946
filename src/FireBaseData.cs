/*
 * Keeps one card-game room in step with the Firebase Realtime Database for the local player named
 * by Room.type, Room.number and Room.player. Awake caches sibling components, marks the player
 * present and subscribes to the player's win value and to the room node. Start loads the
 * usernames, and GetData reads the whole room-type node into the public game-state fields, then
 * starts the timer or calls FbaseCangkul when the state calls for it. FbaseBuang records a played
 * card and then either advances the move or ends the round through Turn. WinOrLose writes results
 * and payouts, while the pause and disable handlers write quit state and remove the listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Database;
using Image = UnityEngine.UI.Image;
using Firebase.Extensions;

public class FireBaseData : MonoBehaviour
{
    private UpdateDuitWin updateDuitWin;
    private Timer timer;
    private FireBaseCard fbaseCard;
    [HideInInspector]
    public UiPanel uiPanel;
    private int count = 0;
    public int deckIndex = 0;
    /// <summary>
    /// Number of entries under the room's place node as of the last GetData; FbaseBuang writes the
    /// next card at this index.
    /// </summary>
    public int p = 0;
    public int playerCount = 0;
    public int handCount;
    public int playerIndex;
    public int currType;
    public int totalPlayer;
    /// <summary>
    /// Number of slots whose win value was still "null" at the last GetData, as counted by
    /// SisaPlayer.
    /// </summary>
    public int sisaPlayer;
    /// <summary>
    /// The slot number taken from Room.player in Start.
    /// </summary>
    public int thisPlayerIndex;
    public List<Card> place = new List<Card>();
    /// <summary>
    /// Number of children under players, set in GetData; the loops over "player0" upward stop
    /// before this count.
    /// </summary>
    public int jumlahPlayer = 4;
    public string currPlayer = "player0";
    public string countingPlayer = "player0";
    public bool endTurn = false;
    public bool deleted = false;
    /// <summary>
    /// Maps slot keys to usernames. Awake seeds slots 0 to 3 with the text "null", so lookups for
    /// those keys in WinOrLose always find an entry.
    /// </summary>
    private Dictionary<string, string> username = new Dictionary<string, string>();
    public string currUsername;
    public string maxPlayer;
    public string isCounting;
    public string win;
    /// <summary>
    /// The highest card value on the table this round; maxPlayer holds the slot that played it.
    /// </summary>
    public int maxNumb;
    public bool onlyAI = false;
    public GameObject places;
    private DatabaseReference reference;
    private string[] player = new string[4];
    private int g;

    private void Awake()
    {
        // Seeds the four slots before GetUsername overwrites the ones that have names.
        username.Add("player0","null");
        username.Add("player1","null");
        username.Add("player2","null");
        username.Add("player3","null");
        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance,
            "https://YOUR-FIREBASE-PROJECT.firebaseio.com/");
        // Set the database base reference for the current scene.
        reference = FirebaseDatabase.DefaultInstance.RootReference;

        updateDuitWin = GetComponent<UpdateDuitWin>();

        fbaseCard = GetComponent<FireBaseCard>();
        uiPanel = GetComponent<UiPanel>();
        timer = GetComponent<Timer>();
        
        // Keeps the player loop running while the app is unfocused, so database callbacks and the
        // timer continue.
        Application.runInBackground = true;
        // Marks this player as present on entering the scene; OnApplicationPause flips this value.
        reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("quit").Child("onQuit").SetValueAsync("false");
        // PanelWinOrLose runs when this player's win value changes, and DeleteRoom runs on any
        // change under the room node. OnDisable removes both handlers.
        reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player)
            .Child("win").ValueChanged += PanelWinOrLose;
        reference.Child(Room.type).Child(Room.number).ValueChanged += DeleteRoom;
    }

    private void Start()
    {
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("startRematch").SetValueAsync("false");
        // Turns the slot name into its number, so "player2" gives 2; a name outside player0 to
        // player3 leaves the default 0.
        for (int i = 0; i < 4; i++)
        {
            if (Room.player == "player" + i)
            {
                thisPlayerIndex = i;
            }
        }

        // Slot player0 starts as the counting player, the client that starts the timer in GetData.
        if (Room.player == "player0")
        {
            reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("counting")
                .SetValueAsync("true");
        }
        // Both calls issue independent reads, and their callbacks may arrive in either order.
        GetUsername();
        GetData();
    }

    void GetUsername()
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
                    // ChildrenCount is a long, converted to int by way of its string form.
                    int playerCount = int.Parse(snapshot.Child(Room.number).Child("players").ChildrenCount.ToString());
                    // Stops at the first slot without a username, so any later slots keep "null".
                    for (int i = 0; i < playerCount; i++)
                    {
                        string user = snapshot.Child(Room.number).Child("players").Child("player" + i).Child("username")
                            .Value?.ToString();
                        if (user!=null)
                        {
                            username["player"+i] = user;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            });
    }
    /// <summary>
    /// Rereads the whole node for the room type and refreshes the game-state fields for this room.
    /// The derived counts are recomputed here and nowhere else.
    /// </summary>
    public void GetData()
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

                    maxNumb = int.Parse(snapshot.Child(Room.number).Child("maxNumb").Value.ToString());
                    maxPlayer = snapshot.Child(Room.number).Child("maxPlayer").Value.ToString();
                    p = int.Parse(snapshot.Child(Room.number).Child("place").ChildrenCount.ToString());
                    currPlayer = snapshot.Child(Room.number).Child("currentPlayer").Value.ToString();
                    currUsername = snapshot.Child(Room.number).Child("players").Child(currPlayer)
                        .Child("username").Value.ToString();
                    jumlahPlayer = int.Parse(snapshot.Child(Room.number).Child("players").ChildrenCount.ToString());
                    currType = int.Parse(snapshot.Child(Room.number).Child("currentType").Value.ToString());
                    totalPlayer = int.Parse(snapshot.Child(Room.number).Child("totalPlayer").Value.ToString());
                    string onCangkul = snapshot.Child(Room.number).Child("onCangkul").Value.ToString();
                    isCounting = snapshot.Child(Room.number).Child("players").Child(Room.player).Child("counting").Value
                        .ToString();
                    win = snapshot.Child(Room.number).Child("players").Child(Room.player).Child("win").Value.ToString();
                    fbaseCard.cangkulNumb = 0;
                    // The order matters: these helpers read currPlayer and jumlahPlayer, so both
                    // must be assigned above first.
                    playerIndex = Index(snapshot);
                    handCount = HandCount(snapshot);
                    deckIndex = Deck(snapshot);
                    sisaPlayer = SisaPlayer(snapshot);
                    countingPlayer = CountingPlayer(snapshot);

                    // Only the counting client starts the timer, and only while at least two
                    // players are still in the game.
                    if (sisaPlayer > 1 && isCounting == "true")
                    {
                        timer.StartTimer();
                    }
                
                    // On this client's turn with onCangkul set to "true", the move is made
                    // automatically. That happens when the card model is hidden or currType
                    // exceeds 3, and at least two players remain; endTurn and gaDapet are set on
                    // Turn before FbaseCangkul runs.
                    if (currPlayer == Room.player && onCangkul == "true")
                    {
                        if (!tangkas.CardModel.instance.gameObject.activeInHierarchy || currType > 3)
                        {
                            if (sisaPlayer>1)
                            {
                                Turn.instance.endTurn = true;
                                Turn.instance.gaDapet = true;
                                fbaseCard.FbaseCangkul(currPlayer);
                            }
                        }
                    }
                }
            });
    }

    /// <summary>
    /// Plays a card for a slot. It rereads the room and acts only while that slot's placeCard
    /// lambang is -1, so once the write has landed a repeated call does nothing. The card is
    /// written to place index p and to the slot's placeCard, and then the round leader is updated.
    /// </summary>
    public void FbaseBuang(int type,int numb,string player)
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
                    if (int.Parse(snapshot.Child(Room.number).Child("players").Child(player).Child("placeCard").Child("lambang").Value.ToString()) == -1)
                    {
                        reference.Child(Room.type).Child(Room.number).Child("place").Child(p + "")
                            .Child("lambang")
                            .SetValueAsync(type);
                        reference.Child(Room.type).Child(Room.number).Child("place").Child(p + "")
                            .Child("angka")
                            .SetValueAsync(numb);
                        reference.Child(Room.type).Child(Room.number).Child("players").Child(player)
                            .Child("placeCard").Child("lambang")
                            .SetValueAsync(type);
                        reference.Child(Room.type).Child(Room.number).Child("players").Child(player)
                            .Child("placeCard").Child("angka")
                            .SetValueAsync(numb);
                        // When handCount from the last GetData is 0, the card compares as -1, so
                        // it takes the lead only if maxNumb is lower still; the stored card keeps
                        // its real value.
                        if (handCount == 0)
                        {
                            numb = -1;
                        }

                        // Only a strictly higher value takes the lead. With maxNumb 7, a 9 makes
                        // this slot the leader, while another 7 leaves the earlier player ahead.
                        if (maxNumb < numb)
                        {
              
                            maxNumb = numb;
                            maxPlayer = player;
                        }

                        // A maxNumb of 0 hands the lead to the slot that just played.
                        if (maxNumb == 0)
                        {
                            maxPlayer = player;
                        }

                        // A card placed at the last index ends the round; for example, p 3 with
                        // totalPlayer 4 forces endTurn.
                        if (p == totalPlayer - 1)
                        {
                            Turn.instance.endTurn = true;
                        }

                        // A finished round goes to NextTurn for the leader after a delay;
                        // otherwise NextMove receives the leading value, this card's type, the
                        // leader and the slot that just played.
                        if (Turn.instance.endTurn)
                        {
                            StartCoroutine(ClearPlace());
                        }
                        else
                        {
                            Turn.instance.NextMove(maxNumb, type, maxPlayer, player);
                        }
                    }
                }
            });
    }

    /// <summary>
    /// Waits half a second, then passes NextTurn the value of maxPlayer at that moment.
    /// </summary>
    public IEnumerator ClearPlace()
    {
        yield return new WaitForSeconds(0.5f);
        Turn.instance.NextTurn(maxPlayer);
    }

    /// <summary>
    /// Reacts to changes in this player's win value only while more than one player remained at the
    /// last GetData. It disables this player's cards, starts the rematch timer on the counting
    /// client, and shows the win panel for "true" or the lose panel for "false".
    /// </summary>
    void PanelWinOrLose(object sender, ValueChangedEventArgs e)
    {
        if (sisaPlayer>1)
        {
            fbaseCard.Disable(Room.player);
            if (isCounting=="true")
            {
                Turn.instance.rematch.StartTimer();
            }
            // A missing value, or any value other than "true" or "false" such as "null", shows
            // neither panel.
            if(e.Snapshot.Value != null  ) {
                if (e.Snapshot.Value.ToString() == "true")
                {
                    uiPanel.panelMenang.SetActive(true);
                }
                else if (e.Snapshot.Value.ToString() == "false"){
                    fbaseCard.Disable(Room.player);
                    uiPanel.panelKalah.SetActive(true);
                }
            }
            
        }
        
    }

    /// <summary>
    /// Writes a win value for one slot and, unless the username is "BOT", starts the money and
    /// win-count updates through UpdateDuitWin. The snapshot is used only when two or fewer players
    /// remain.
    /// </summary>
    public void WinOrLose(string player, string win, DataSnapshot snapshot)
    {
        reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("win")
            .SetValueAsync(win);
        if (username[player]!="BOT")
        {
            StartCoroutine(updateDuitWin.NambahDuit(username[player], win,player));
            StartCoroutine(updateDuitWin.UpdateWin(username[player], win));
        }
        // With two or fewer players left, the game ends. The opposite result goes to the first
        // other slot whose win is still "null". Example: player1 gets "true", so that slot gets
        // "false".
        if (sisaPlayer <= 2)
        {
            if (win == "true")
            {
                win = "false";
            }
            else
            {
                win = "true";
            }
            reference.Child(Room.type).Child(Room.number).Child("endGame")
                .SetValueAsync("true");
            for (int i = 0; i < jumlahPlayer; i++)
            {
                if (player != "player" + i)
                {
                    string winLoser = snapshot.Child(Room.number).Child("players").Child("player" + i).Child("win")
                        .Value.ToString();
                    if (winLoser == "null")
                    {
                        reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("win")
                            .SetValueAsync(win);
                        if (username["player"+i]!="BOT")
                        {
                            StartCoroutine(updateDuitWin.NambahDuit(username["player"+i], win,"player"+i));
                            StartCoroutine(updateDuitWin.UpdateWin(username["player"+i], win));
                        }
                       
                        // Only one other slot receives the opposite result.
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// A null room value means the room node no longer exists; the deleted flag then keeps
    /// OnApplicationPause from writing into the room or removing it again.
    /// </summary>
    void DeleteRoom(object sender, ValueChangedEventArgs e)
    {
        if(e.Snapshot.Value == null  )
        {
            deleted = true;
        }
    }
    /// <summary>
    /// Counts the current player's hand entries from index 0 up to 54, stopping at the first
    /// lambang of "-1". Lambang values 3, 0, 2, -1 give 3, and a missing hand gives 0.
    /// </summary>
    public int HandCount(DataSnapshot snapshot)
    {
        if (snapshot.Child(Room.number).Child("players").Child(currPlayer).Child("hand").Value != null)
        {
            int count = 0;
            for (int i = 0; i < 54; i++)
            {
                if (snapshot.Child(Room.number).Child("players").Child(currPlayer).Child("hand")
                        .Child(i.ToString())
                        .Child("lambang").Value.ToString() != "-1")
                {
                    count++;
                }
                else
                {
                    break;
                }
            }

            return count;
        }
        return 0;
    }

    /// <summary>
    /// Returns the number of the slot matching currPlayer among the first jumlahPlayer slots, or 0
    /// when none matches. The snapshot isn't read.
    /// </summary>
    public int Index(DataSnapshot snapshot)
    {
        int index = 0;
        for (int i = 0; i < jumlahPlayer; i++)
        {
            if ("player" + i == currPlayer)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// Counts slots whose win is still "null". onlyAI stays true unless one of them has a username
    /// other than "BOT". Example: player0 finished, player1 "BOT" and player2 a person still
    /// playing give 2, with onlyAI false.
    /// </summary>
    public int SisaPlayer(DataSnapshot snapshot)
    {
        int sisa = 0;
        onlyAI = true;
        for (int i = 0; i < jumlahPlayer; i++)
        {
            if (snapshot.Child(Room.number).Child("players").Child("player" + i).Child("win").Value.ToString() == "null")
            {
                if (snapshot.Child(Room.number).Child("players").Child("player" + i).Child("username").Value.ToString() != "BOT")
                {
                    onlyAI = false;
                }
                sisa++;
            }
        }
        
        return sisa;
    }
    /// <summary>
    /// Returns the index of the first present deck entry from 0 to 53, or 0 when the deck is
    /// absent. Entries starting at 12 give 12.
    /// </summary>
    public int Deck(DataSnapshot snapshot)
    {
        int index = 0;
        if (snapshot.Child(Room.number).Child("deck").Value != null)
        {
            for (int i = 0; i < 54; i++)
            {
                if (snapshot.Child(Room.number).Child("deck").Child(i.ToString()).Value != null)
                {
                    index = i;
                    break;
                }
            }
        }

        return index;
    }

    /// <summary>
    /// Returns the first slot whose counting is "true", falling back to "player0" when none is.
    /// </summary>
    public string CountingPlayer(DataSnapshot snapshot)
    {
        string player = "player0";
        for (int i = 0; i < jumlahPlayer; i++)
        {
            if ( snapshot.Child(Room.number).Child("players").Child("player"+i).Child("counting").Value.ToString() == "true")
            {
                player = "player" + i;
                break;
            }
        }

        return player;
    }

    /// <summary>
    /// On pause, the player is marked as quitting, counting is cleared, and counting is handed over
    /// through Timer if this client held it. After the game has ended, one refusal is added to
    /// rematch. Once refusals reach jumlahPlayer - 1, the room is removed, or the whole room-type
    /// node is set to "0" when RoomCount reports at most one room. With 4 players and refuseRematch
    /// at 2, the total reaches 3 and triggers removal. On resume, onQuit returns to "false".
    /// </summary>
    private void OnApplicationPause(bool close)
    {
        if (close==true)
        {
            // Skips the writes once the room node has been deleted, so the room isn't recreated
            // with only these fields.
            if (!deleted)
            {
                reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("quit")
                    .Child("onQuit").SetValueAsync("true");
                reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("counting")
                    .SetValueAsync("false");
            }

            if (isCounting =="true")
            {
                timer.ChangeCounting();
            }

            if (Turn.instance.endGame)
            {
                int refuse = Turn.instance.rematch.refuseRematch + 1;
                reference.Child(Room.type).Child(Room.number).Child("rematch").Child("refuse").SetValueAsync(refuse);
                if (refuse>=jumlahPlayer-1 && Turn.instance.endGame && !deleted)
                {
                    if (RoomCount.instance.count>1)
                    {
                        reference.Child(Room.type).Child(Room.number).RemoveValueAsync();
                    }
                    else
                    {
                        reference.Child(Room.type).SetValueAsync("0");
                    }
                }
            }
        }
        else
        {
            reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("quit")
                    .Child("onQuit").SetValueAsync("false");
        }
    }

    /// <summary>
    /// Hands counting over if this client held it, and detaches the two handlers added in Awake so
    /// the database no longer calls back into this object.
    /// </summary>
    private void OnDisable()
    {
        if (isCounting == "true")
        {
            timer.ChangeCounting();
        }
        reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player)
            .Child("win").ValueChanged -= PanelWinOrLose;
        reference.Child(Room.type).Child(Room.number).ValueChanged -= DeleteRoom;
    }
}
