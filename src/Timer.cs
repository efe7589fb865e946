/*
 * Runs a per-turn countdown shared through the Firebase Realtime Database. The client whose own
 * counting node turns "true" reloads the stored time, advances it each frame and publishes whole
 * seconds to the room's time node, and each client with this component mirrors that value into one
 * of four stopwatches. Start and ActivePlayer keep activePlayer, the seats that ChangeCounting may
 * hand counting to. Once time passes maxTime, Update calls AutoMove.AutoBuang. A stopTimer signal
 * resets the counter through StopTimer, and OnDisable removes the handlers added in Awake and
 * Start.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
using Firebase;
using Firebase.Unity.Editor;
using System;
using Firebase.Extensions;

public class Timer : MonoBehaviour
{
    /// <summary>
    /// Sibling AutoMove component whose AutoBuang runs once this client's countdown passes maxTime.
    /// </summary>
    AutoMove auto;
    private DatabaseReference reference;
    /// <summary>
    /// True while this client advances time. Update clears it on timeout, and while it stays false
    /// with onCounting true, time is held at 0.
    /// </summary>
    public bool onTimer;
    public bool end;
    public bool onCounting;
    public float time;
    FireBaseData fbaseData;
    Rematch rematch;
    /// <summary>
    /// Seat numbers of the other seats that ChangeCounting may pick from; it never holds this
    /// client's own seat.
    /// </summary>
    public List<int> activePlayer = new List<int>();
    /// <summary>
    /// Four displays indexed by TimeText, so slot 0 is the one shown when it is the local player's
    /// turn.
    /// </summary>
    public Stopwatch[] stopwatch = new Stopwatch[4];
    private bool onlyAI = true;
    /// <summary>
    /// Limits for a human turn and for a turn whose currUsername is "BOT"; Update copies one of
    /// them into maxTime every frame.
    /// </summary>
    public int maxPlayerTime=7;
    public int maxAITime = 1;
    int maxTime=15;

    void Awake()
    {
        // The editor database URL is set before RootReference is taken, so the reference points at
        // that database.
        FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://card-game.example/");
        reference = FirebaseDatabase.DefaultInstance.RootReference;
        fbaseData = GetComponent<FireBaseData>();
        auto = GetComponent<AutoMove>();
        rematch = GetComponent<Rematch>();
        // Each handler added here is removed in OnDisable through the same paths, so Room.type,
        // Room.number and Room.player must not change while this component is enabled.
        reference.Child(Room.type).Child(Room.number).Child("stopTimer").ValueChanged += StopTimer;
        reference.Child(Room.type).Child(Room.number).Child("time").ValueChanged += SyncTimer;
        reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("counting").ValueChanged += ContinueTimer;
        Application.runInBackground = true;
    }

    // Start is called before the first frame update
    void Start()
    {
        FirebaseDatabase.DefaultInstance
      .GetReference(Room.type)
      .GetValueAsync().ContinueWithOnMainThread(task =>
      {
          if (task.IsFaulted)
          {
                // Handle the error...
                print("EROR");
          }
          else if (task.IsCompleted)
          {

              DataSnapshot snapshot = task.Result;
              // ChildrenCount is turned into an int by way of its string form, and seats are then
              // visited as player0 up to one below that count.
              int playerCount = int.Parse(snapshot.Child(Room.number).Child("players").ChildrenCount.ToString());
              for (int i = 0; i < playerCount; i++)
              {
                  if ((snapshot.Child(Room.number).Child("players").Child("player" + i).Value) != null)
                  {
                      if (Room.player != "player" + i)
                      {
                          reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("win").ValueChanged += ActivePlayer;
                          reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("quit").Child("onQuit").ValueChanged += ActivePlayer;
                          // Here a seat starts as active when its win node holds the text "null";
                          // ActivePlayer later applies a different test based on onQuit and
                          // username.
                          string status = snapshot.Child(Room.number).Child("players").Child("player" + i).Child("win").Value.ToString();
                          if (status == "null")
                          {
                              activePlayer.Add(i);
                          }
                      }
                  }
              }
          }
      });
    }

    // Update is called once per frame
    void Update()
    {
        if (fbaseData.currUsername != "BOT")
        {
            maxTime = maxPlayerTime;
        }
        else
        {
            maxTime = maxAITime;
        }
        if ((!fbaseData.onlyAI) && onCounting == true)
        {
            if (onTimer == true)
            {
                time += Time.deltaTime;
                // Flooring means the limit is exceeded only once time reaches maxTime + 1. With
                // maxTime 7, a time of 7.9 floors to 7 and is still published, while 8.0 takes the
                // timeout branch. Every frame inside the limit issues a database read and write
                // through FbaseTimer.
                if (Mathf.Floor(time) <= (maxTime))
                {
                    FbaseTimer();
                }
                else
                {
                    // Only the client whose seat is the current player locks its cards; the
                    // automatic move runs either way.
                    if (fbaseData.currPlayer == Room.player)
                    {
                        Turn.instance.fbaseCard.LockCard();
                    }
                    // Clearing onTimer first makes the timeout branch run once. onCounting stays
                    // true, so later frames fall to the else branch and hold time at 0.
                    onTimer = false;
                    auto.AutoBuang();
                }
            }
            else
            {
                time = 0;
            }
        }
        
    }

    void FbaseTimer()
    {
        // Reads the room type first and writes only while the room node still exists, so no time
        // value is written under a removed room.
        FirebaseDatabase.DefaultInstance
          .GetReference(Room.type)
          .GetValueAsync().ContinueWithOnMainThread(task =>
          {
              if (task.IsFaulted)
              {
                  // Handle the error...
                  print("EROR");
              }
              else if (task.IsCompleted)
              {
                  DataSnapshot snapshot = task.Result;
                  if (snapshot.Child(Room.number).Value != null)
                  {
                      reference.Child(Room.type).Child(Room.number).Child("time").SetValueAsync(Mathf.Floor(time));
                  }
              }
          });
    }

    void SyncTimer(object sender, ValueChangedEventArgs e)
    {
        if (Turn.instance.fbaseData.sisaPlayer > 1)
        {
            if (e.Snapshot.Value != null)
            {
                // Only the stopwatch at TimeText's index can be shown, and only for a value above
                // 0. A value of 0, as StopTimer writes, hides and zeroes all four.
                for (int i=0;i<4;i++)
                {
                    if (TimeText() == i)
                    {
                        if (int.Parse(e.Snapshot.Value.ToString()) > 0)
                        {
                            stopwatch[i].gameObject.SetActive(true);
                            stopwatch[i].time = int.Parse(e.Snapshot.Value.ToString());
                            stopwatch[i].maxTime = maxTime;
                        }
                        else
                        {
                            stopwatch[i].gameObject.SetActive(false);
                            stopwatch[i].time = 0;
                        }
                    }
                    else
                    {
                        stopwatch[i].gameObject.SetActive(false);
                        stopwatch[i].time = 0;
                    }
                }
            }
        }
   

    }

    /// <summary>
    /// Resumes from the room's stored time instead of 0, so when counting moves to this client it
    /// continues from the last published second. The time node must hold a value, or the parse
    /// fails before onTimer and onCounting are set.
    /// </summary>
    public void StartTimer()
    {
        FirebaseDatabase.DefaultInstance
          .GetReference(Room.type)
          .GetValueAsync().ContinueWithOnMainThread(task =>
          {
              if (task.IsFaulted)
              {
                  // Handle the error...
                  print("EROR");
              }
              else if (task.IsCompleted)
              {
                  DataSnapshot snapshot = task.Result;
                  time = int.Parse(snapshot.Child(Room.number).Child("time").Value.ToString());
                  onTimer = true;
                  onCounting = true;
              }
          });
    }

    /// <summary>
    /// Triggered by this client's own counting node; only the text "true" starts the timer, and any
    /// other value is ignored.
    /// </summary>
    void ContinueTimer(object sender, ValueChangedEventArgs e)
    {
       
        if (Turn.instance.fbaseData.sisaPlayer > 1)
        {
            if (e.Snapshot.Value != null)
            {
                if (e.Snapshot.Value.ToString() == "true")
                {
                    StartTimer();
                }
            }
        }
        
    }

    /// <summary>
    /// Rebuilds activePlayer from scratch after a fresh read whenever a watched win or onQuit node
    /// changes to a non-null value.
    /// </summary>
    void ActivePlayer(object sender, ValueChangedEventArgs e)
    {
        if (e.Snapshot.Value != null)
        {
            FirebaseDatabase.DefaultInstance
          .GetReference(Room.type)
          .GetValueAsync().ContinueWithOnMainThread(task =>
          {
              if (task.IsFaulted)
              {
                  // Handle the error...
                  print("EROR");
              }
              else if (task.IsCompleted)
              {
                  DataSnapshot snapshot = task.Result;
                  activePlayer.Clear();
                  for (int i = 0; i < fbaseData.jumlahPlayer; i++)
                  {
                      if ((snapshot.Child(Room.number).Child("players").Child("player" + i).Value) != null)
                      {
                          if (Room.player != "player" + i)
                          {
                              string status = snapshot.Child(Room.number).Child("players").Child("player" + i).Child("quit").Child("onQuit").Value.ToString();
                              string username = snapshot.Child(Room.number).Child("players").Child("player" + i).Child("username").Value.ToString();
                              // A seat stays eligible only while its onQuit is "false" and its
                              // username is not "AI"; win is not checked here.
                              if (status == "false" && username != "AI")
                              {
                                  activePlayer.Add(i);
                              }
                          }
                      }
                  }
              }
          });
        }
    }

    /// <summary>
    /// Hands the countdown on: this client stops counting and one seat from activePlayer gets its
    /// counting node set to "true". That starts StartTimer on that client through ContinueTimer.
    /// Nothing happens once fbaseData.deleted is true.
    /// </summary>
    public void ChangeCounting()
    {
        if (!fbaseData.deleted) {
            if (!Turn.instance.endGame)
            {
                onTimer = false;
                onCounting = false;
                // Random.Range with ints excludes the upper bound, so with three entries i is 0, 1
                // or 2. An empty activePlayer makes the index lookup fail.
                int i = UnityEngine.Random.Range(0, activePlayer.Count);
                reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + activePlayer[i]).Child("counting").SetValueAsync("true");
            }
            else if ((rematch.time < rematch.maxTime) && !fbaseData.deleted)
            {
                // After endGame, the same handoff happens only while rematch.time is below
                // rematch.maxTime.
                onTimer = false;
                onCounting = false;
                int i = UnityEngine.Random.Range(0, activePlayer.Count);
                reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + activePlayer[i]).Child("counting").SetValueAsync("true");
            }
        }
    }

    void StopTimer(object sender, ValueChangedEventArgs e)
    {
        if (onCounting)
        {
            if (Turn.instance.fbaseData.sisaPlayer > 1)
            {
                if (e.Snapshot.Value != null)
                {
                    if (e.Snapshot.Value.ToString() == "true")
                    {
                        onTimer = false;
                        onCounting = false;
                        time = 0;
                        // Writing stopTimer back to "false" lets a later "true" raise a new
                        // change, and the 0 written to time makes SyncTimer hide every stopwatch.
                        reference.Child(Room.type).Child(Room.number).Child("stopTimer").SetValueAsync("false");
                        reference.Child(Room.type).Child(Room.number).Child("time").SetValueAsync(0);
                    }
                }
            }
        }
       
    }

    /// <summary>
    /// Returns the stopwatch slot of the current player as seen from the local seat, equal to
    /// (current seat − local seat) mod 4, so it is 0 on the local player's turn. Example:
    /// currPlayer "player2" and Room.player "player3" give (2 − 3) mod 4 = 3. Any Room.player other
    /// than player0 to player2 is treated as player3, and an unmatched currPlayer returns 0.
    /// </summary>
    int TimeText()
    {
        int index = 0;
        if (fbaseData.currPlayer == "player0")
        {
            if (Room.player == "player0")
            {
                index = 0;
            }
            else if (Room.player == "player1")
            {
                index = 3;
            }
            else if (Room.player == "player2")
            {
                index = 2;
            }
            else
            {
                index = 1;
            }
        }
        else if (fbaseData.currPlayer == "player1")
        {
            if (Room.player == "player0")
            {
                index = 1;
            }
            else if (Room.player == "player1")
            {
                index = 0;
            }
            else if (Room.player == "player2")
            {
                index = 3;
            }
            else
            {
                index = 2;
            }
        }
        else if (fbaseData.currPlayer == "player2")
        {
            if (Room.player == "player0")
            {
                index = 2;
            }
            else if (Room.player == "player1")
            {
                index = 1;
            }
            else if (Room.player == "player2")
            {
                index = 0;
            }
            else
            {
                index = 3;
            }
        }
        else if (fbaseData.currPlayer == "player3")
        {
            if (Room.player == "player0")
            {
                index = 3;
            }
            else if (Room.player == "player1")
            {
                index = 2;
            }
            else if (Room.player == "player2")
            {
                index = 1;
            }
            else
            {
                index = 0;
            }
        }
        return index;
    }

    /// <summary>
    /// Per-seat handlers are removed for every seat below jumlahPlayer other than the local one.
    /// </summary>
    void OnDisable()
    {
        reference.Child(Room.type).Child(Room.number).Child("stopTimer").ValueChanged -= StopTimer;
        reference.Child(Room.type).Child(Room.number).Child("time").ValueChanged -= SyncTimer;
        reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("counting").ValueChanged -= ContinueTimer;
        for (int i = 0; i < fbaseData.jumlahPlayer; i++)
        {
            if (Room.player != "player" + i)
            {
                reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("win").ValueChanged -= ActivePlayer;
                reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("quit").Child("onQuit").ValueChanged -= ActivePlayer;
            }
        }
    }
}
