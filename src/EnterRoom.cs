/*
 * Runs the pre-game waiting room against the Firebase Realtime Database, under the room node
 * Room.type/Room.number. SetValueChange reads the room once and then hooks handlers for player
 * joins and leaves, room removal, and the statusbermain and startGame flags. RemoveValueChanged
 * detaches those handlers, so it must run while Room.type and Room.number still name the same
 * room. Update keeps the shown player count current. On the client in slot player0, it also runs a
 * 15-second countdown that fills the empty slots with bot records once. Leaving by button or by
 * pausing the app removes a player slot, tears the room down when fewer than two players remain,
 * and clears the shared Room fields.
 */
using UnityEngine;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Firebase.Extensions;

public class EnterRoom : MonoBehaviour
{
    /// <summary>
    /// Set once the bot countdown has fired. After that, Update never runs the countdown branch
    /// again for this object, even if this client stays in slot player0.
    /// </summary>
    bool stopCount;
    public Stopwatch stopWatch;
    public GameObject timerEnterRoom;
    public GameObject panelLoading;
    FireBasePlayer fbasePlayer;
    DatabaseReference reference;
    public GameObject panelWaiting;
    /// <summary>
    /// Player count of the current room, refreshed from the players child count by SetValueChange
    /// and UpdatePemain. It is also the first slot AIenter fills, since slots are numbered from
    /// player0 upward.
    /// </summary>
    public int pemain = 1;
    public int maxPemain = 2;
    public GameObject panelJumlahPemain;
    public UnityEngine.UI.Text textPemain;
    public UnityEngine.UI.Button playButton;
    /// <summary>
    /// Passed to the stopwatch for display only; the bot trigger in Update uses a fixed 15 seconds
    /// whatever this value is.
    /// </summary>
    public int maxTime;
    /// <summary>
    /// Seconds accumulated by Update on the player0 client. It is reset to 0 when this client is
    /// not in slot player0 and after the bots are added.
    /// </summary>
    float timerAI;


    /// <summary>
    /// Hides the stopwatch until Update finds this client in slot player0, and caches the database
    /// root used for every write in this class.
    /// </summary>
    void Awake()
    {
        stopWatch.gameObject.SetActive(false);
        fbasePlayer = GetComponent<FireBasePlayer>();
        // Set this before calling into the realtime database.
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://card-game-db.example/");

        // Get the root reference location of the database.
        reference = FirebaseDatabase.DefaultInstance.RootReference;

        panelWaiting.gameObject.SetActive(false);

        // Keeps Update and the database callbacks running while the application is not focused, so
        // the countdown and the player count keep advancing.
        Application.runInBackground = true;

        // Get the root reference location of the database.
        reference = FirebaseDatabase.DefaultInstance.RootReference;

    }
    private void Update()
    {
        if (!stopCount)
        {
            // Only the client in slot player0 shows the start button and runs the bot countdown;
            // every other client keeps both hidden and its timer at zero.
            if (Room.player == "player0")
            {
                stopWatch.gameObject.SetActive(true);
                playButton.gameObject.SetActive(true);
                timerAI += Time.deltaTime;
                stopWatch.time = Mathf.Floor(timerAI);
                stopWatch.maxTime = maxTime;
                // Example: with Time.deltaTime of 0.5, the branch fires on the 31st frame, when
                // timerAI reaches 15.5. It fires once, because stopCount is set in the same step.
                if (timerAI > 15)
                {
                    timerAI = 0;
                    AIenter();
                    stopCount = true;
                }
            }
            else
            {
                playButton.gameObject.SetActive(false);
                stopWatch.gameObject.SetActive(false);
                timerAI = 0;
            }
        }

        // Starting is allowed only with at least two players. This count can include bots written
        // by AIenter once the players listener updates pemain.
        if (pemain > 1)
        {
            playButton.interactable = true;
        }
        else
        {
            playButton.interactable = false;
        }

        textPemain.text = "pemain : " + pemain;
    }

    /// <summary>
    /// Writes a full bot player record into each free slot. All values are stored as strings,
    /// including the numeric ones and the text null for win.
    /// </summary>
    void AIenter()
    {
        int numb = 1;
        // Room.noRematch is raised only when this client was alone, so every opponent will be a
        // bot.
        if (pemain == 1)
        {
            Room.noRematch = true;
        }
        // Example: pemain 1 and maxPemain 4 writes player1, player2 and player3 with nicknames
        // BOT1, BOT2 and BOT3. If pemain already equals maxPemain, nothing is written. Each
        // SetValueAsync is started without waiting for its result.
        for (int i = pemain; i < maxPemain; i++)
        {
            //masukin bot kedalam room
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("hand").SetValueAsync("0");
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("placeCard").Child("lambang").SetValueAsync("-1");
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("placeCard").Child("angka").SetValueAsync("-1");
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("username").SetValueAsync("BOT");
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("nickname").SetValueAsync("BOT" + numb);
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("duit").SetValueAsync("1000");
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("quit").Child("onQuit").SetValueAsync("false");
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("quit").Child("count").SetValueAsync("0");
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("counting").SetValueAsync("false");
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("win").SetValueAsync("null");
            numb++;
        }
    }

    //memasang event untuk semua variable yang berkaitan dengan game
    public void SetValueChange()
    {
        // Reads the whole Room.type node. Only when that read succeeds does it hook the listeners,
        // set the player count and switch from the player-count panel to the waiting panel. On a
        // failed read nothing is hooked and only a log line is written.
        FirebaseDatabase.DefaultInstance
       .GetReference(Room.type)
       .GetValueAsync().ContinueWithOnMainThread(task =>
       {
           if (task.IsFaulted)
           {
               Debug.Log("EROR");
           }
           else if (task.IsCompleted)
           {
               DataSnapshot snapshot = task.Result;

               // UpdatePemain is hooked to both additions and removals, so the count is re-read on
               // every join and leave; the same ChildRemoved event also reaches QuitRoom.
               reference.Child(Room.type).Child(Room.number).Child("players").ChildAdded += UpdatePemain;
               reference.Child(Room.type).Child(Room.number).Child("players").ChildRemoved += UpdatePemain;
               reference.Child(Room.type).Child(Room.number).Child("players").ChildRemoved += QuitRoom;
               // CloseRoom listens on the whole Room.type node, so it fires whenever any room of
               // this type is removed and has to check whether it was this one.
               reference.Child(Room.type).ChildRemoved += CloseRoom;
               reference.Child(Room.type).Child(Room.number).Child("statusbermain").ValueChanged += StartGame;
               reference.Child(Room.type).Child(Room.number).Child("startGame").ValueChanged += LoadingEnterRoom;


               //mengupdate jumlah pemain dalam room
               pemain = int.Parse(snapshot.Child(Room.number).
                 Child("players").ChildrenCount.ToString());

               // These panel changes run in the read's main-thread continuation instead of straight
               // from the button handler.
               panelJumlahPemain.SetActive(false);
               panelWaiting.SetActive(true);

               //ketika jumlah pemain sudah full maka init game atau membagi starting card dan bulatan nyawa
               if (pemain == int.Parse(snapshot.Child(Room.number).Child("totalPlayer").Value.ToString()))
               {
                   // When the read count equals the room's totalPlayer value, the client that
                   // completes the room runs SettingData.instance.SetData. totalPlayer must exist,
                   // or Value.ToString has nothing to convert.
                   SettingData.instance.SetData();
               }
           }
       });
    }

    /// <summary>
    /// Shows the loading panel once the room's startGame flag becomes the string true; any other
    /// value leaves the panel as it is.
    /// </summary>
    public void LoadingEnterRoom(object sender, ValueChangedEventArgs e)
    {
        if (e.Snapshot.Value != null && e.Snapshot.Value.ToString() == "true")
        {
            panelLoading.SetActive(true);
        }
    }

    //mengeupdate jumlah pemain dalam room pada firebase
    void UpdatePemain(object sender, ChildChangedEventArgs e)
    {
        // Room.type is cleared on leaving, so a listener event that arrives afterwards is ignored
        // instead of building a path from null.
        if (Room.type != null)
        {
            FirebaseDatabase.DefaultInstance
           .GetReference(Room.type)
           .GetValueAsync().ContinueWithOnMainThread(task =>
           {
               if (task.IsFaulted)
               {
                   Debug.Log("EROR");
               }
               else if (task.IsCompleted)
               {
                   DataSnapshot snapshot = task.Result;

                   pemain = int.Parse(snapshot.Child(Room.number).
                     Child("players").ChildrenCount.ToString());
               }
           });

        }
    }

    //event ketika keluar
    public void OnClickQuit()
    {
        // The database writes and RemoveValueChanged need Room.type and Room.number, so they all
        // run before the three Room fields are set to null.
        if (Room.type != null)
        {
            panelWaiting.gameObject.SetActive(false);
            // With fewer than two players the room is torn down. If fbasePlayer.jumlahroom is
            // above 1, only this room is removed; otherwise the whole Room.type node is replaced
            // by the string 0.
            if (pemain < 2)
            {
                if (fbasePlayer.jumlahroom > 1)
                {
                    reference.Child(Room.type).Child(Room.number).RemoveValueAsync();
                }
                else
                {
                    reference.Child(Room.type).SetValueAsync("0");
                }
            }
            // Removes the highest occupied slot, computed from the count rather than from
            // Room.player; for example, pemain 3 removes player2. QuitRoom on clients above slot 0
            // then moves their own records down one slot.
            reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + (pemain - 1))
                .RemoveValueAsync();
        }

        if (Room.type != null)
        {
            RemoveValueChanged();
        }

        Room.type = null;
        Room.player = null;
        Room.number = null;
    }

    //jika pemain keluar jumlah pemain akan berkurang dan isi dari firebase databasenya akan berganti dengan pemain dibawahnya
    void QuitRoom(object sender, ChildChangedEventArgs args)
    {
        // Runs on every removal under players and re-reads the room. If the room still exists, a
        // client in slot 1 to 3 takes the slot one below its own and rewrites its username,
        // nickname and duit there from User. This happens whichever slot was removed.
        if (Room.type != null)
        {
            FirebaseDatabase.DefaultInstance
               .GetReference(Room.type).Child(Room.number)
               .GetValueAsync().ContinueWithOnMainThread(task =>
               {
                   if (task.IsFaulted)
                   {
                       Debug.Log("EROR");
                   }
                   else if (task.IsCompleted)
                   {
                       Debug.Log("aaa" + Room.player);
                       DataSnapshot snapshot = task.Result;
                       if (snapshot.Value != null)
                       {
                           int deleted = -1;
                           //mencari kolom pemain yang tidak terpakai
                           for (int i = 0; i < 4; i++)
                           {
                               if (snapshot.Child("players").Child("player" + i).Value == null)
                               {
                                   deleted = i;
                                   break;
                               }
                           }
                           int player = 0;
                           //mencari pemain (player+i) yang ada di room
                           for (int i = 0; i < 4; i++)
                           {
                               if ("player" + i == Room.player)
                               {
                                   player = i;
                                   break;
                               }

                           }
                           // Example: Room.player player2 becomes player1, and the profile is
                           // written to players/player1. A client in player0, or one whose name
                           // matches none of player0 to player3, leaves player at 0 and writes
                           // nothing.
                           if (player > 0)
                           {
                               //ketika pemain yang keluar itu adalah pemain sekarang yang sedang dalam room
                               //maka pemain sekarang akan berganti pemain
                               player--;
                               Room.player = "player" + player;
                               // The client moving into slot player0 also records its own username
                               // as the room's master.
                               if (player == 0)
                               {
                                   //jika pemain sudah 1 maka master akan diubah ke pemain yang masih tersisa
                                   reference.Child(Room.type).Child(Room.number).Child("master").SetValueAsync(User.username);

                               }

                               //memindahkan pemain pemain yang masih tersisa ke kolom kosong tepat diatasnya
                               reference.Child(Room.type).Child(Room.number).Child("players")
                               .Child(Room.player).Child("username").SetValueAsync(User.username);

                               reference.Child(Room.type).Child(Room.number).Child("players")
                               .Child(Room.player).Child("nickname").SetValueAsync(User.nickname);

                               reference.Child(Room.type).Child(Room.number).Child("players")
                               .Child(Room.player).Child("duit").SetValueAsync(User.duit);

                           }

                       }
                   }
               });
        }

    }

    /// <summary>
    /// Fires when any child of Room.type is removed. Reading this room's own path tells whether the
    /// removed room was this one. A null value means it is gone, so the waiting panel is closed and
    /// the listeners are detached.
    /// </summary>
    void CloseRoom(object sender, ChildChangedEventArgs e)
    {
        if (Room.type != null)
        {
            FirebaseDatabase.DefaultInstance
              .GetReference(Room.type).Child(Room.number)
              .GetValueAsync().ContinueWithOnMainThread(task =>
              {
                  if (task.IsFaulted)
                  {
                      Debug.Log("EROR");
                  }
                  else if (task.IsCompleted)
                  {
                      DataSnapshot snapshot = task.Result;
                          if (snapshot.Value == null)
                          {
                              //room tertutup
                              panelWaiting.SetActive(false);
                              RemoveValueChanged();
                          }
                  }
              });
        }
    }

    /// <summary>
    /// Button action: shows loading and runs SettingData.instance.SetData. The scene change itself
    /// happens in StartGame, once statusbermain becomes true.
    /// </summary>
    public void OnClickStartGame()
    {
        panelLoading.SetActive(true);
        SettingData.instance.SetData();
    }

    void StartGame(object sender, ValueChangedEventArgs e)
    {
        if (e.Snapshot.Value != null && e.Snapshot.Value.ToString() == "true")
        {
            //loading
            panelLoading.SetActive(true);
            // Listeners are detached before the inroom scene loads, so room changes no longer call
            // into this object after the switch.
            RemoveValueChanged();
            SceneManager.LoadSceneAsync("inroom");
        }

    }

    /// <summary>
    /// Pausing the application, for example sending it to the background on mobile, counts as
    /// leaving through the same path as the quit button.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            OnClickQuit();
        }
    }

    /// <summary>
    /// Builds every path from the current Room.type and Room.number. These must still name the room
    /// the handlers were attached to in SetValueChange, so this runs before the fields are cleared.
    /// </summary>
    public void RemoveValueChanged()
    {
        reference.Child(Room.type).Child(Room.number).Child("players").ChildRemoved -= QuitRoom;
        reference.Child(Room.type).ChildRemoved -= CloseRoom;
        reference.Child(Room.type).Child(Room.number).Child("statusbermain").ValueChanged -= StartGame;
        reference.Child(Room.type).Child(Room.number).Child("players").ChildAdded -= UpdatePemain;
        reference.Child(Room.type).Child(Room.number).Child("players").ChildRemoved -= UpdatePemain;
        reference.Child(Room.type).Child(Room.number).Child("startGame").ValueChanged -= LoadingEnterRoom;
    }

}
