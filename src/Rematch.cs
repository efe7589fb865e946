/*
 * Runs the post-game rematch vote for the room named by the static Room fields, through a Firebase
 * Realtime Database tree under type/number/rematch. Awake resets startRematch to "false" and
 * subscribes to the rematch players, time, refuse, startRematch and loading nodes, plus this
 * player's counting flag; OnDisable removes the same handlers. SetRematch registers the local
 * player as the next playerN. While fewer than two players remain in the game, Update advances a
 * local timer and writes its whole seconds to the shared time node. When the timer reaches maxTime
 * with more than one volunteer, this client sets loading and hands the count to SettingData, and a
 * later "true" on startRematch sends volunteers to inroom and everyone else to lobby.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
using Firebase.Extensions;

public class Rematch : MonoBehaviour
{
    public GameObject rematchPanel;
    public GameObject rematchButton;
    public Text t;


    private DatabaseReference reference;
    FireBaseData fbaseData;
    SettingData setData;

    /// <summary>
    /// This client's slot in rematch/players; the node name is "player" followed by this index.
    /// </summary>
    private int rematchIndex;
    /// <summary>
    /// Number of children under rematch/players, refreshed by AddRematch and RemoveRematch.
    /// </summary>
    private int jumlahRematch;
    public bool isRematch;
    /// <summary>
    /// Set by StartTimer once the shared time has been read, and cleared when the timer reaches
    /// maxTime so the end step runs once.
    /// </summary>
    private bool onCounting;

    public int refuseRematch;

    /// <summary>
    /// Length of the rematch window in whole seconds, compared with the floored time in Update and
    /// with the synced value in SyncRematchTimer.
    /// </summary>
    public int maxTime = 20;
    public float time;

    Timer timer;

    UiPanel uiPanel;
    private void Awake()
    {
        uiPanel = GetComponent<UiPanel>();
        setData = GetComponent<SettingData>();
        fbaseData = GetComponent<FireBaseData>();
        timer = GetComponent<Timer>();



        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://game-database.example/");
        reference = FirebaseDatabase.DefaultInstance.RootReference;

        // Written before the listeners are attached, so a "true" left from an earlier round is
        // replaced.
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("startRematch").SetValueAsync("false");


        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").ChildAdded += AddRematch;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").ChildRemoved += RemoveRematch;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("time").ValueChanged += SyncRematchTimer;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("refuse").ValueChanged += RefuseRematch;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("startRematch").ValueChanged += StartRematch;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("loading").ValueChanged += LoadingRematch;

        // counting belongs to this player's entry in the room's main players node, not in the
        // rematch tree.
        reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("counting").ValueChanged += ContinueCounting;

    }



    private void Update()
    {
        if (!Room.noRematch) {
            if (fbaseData.sisaPlayer < 2)
            {
                if (onCounting)
                {
                    time += Time.deltaTime;
                    // Floor makes the check work in whole seconds. With maxTime 20, writes
                    // continue while time is 20.x, and the end step runs in the first frame whose
                    // floored time equals 20.
                    if (Mathf.Floor(time) <= maxTime)
                    {
                        FbaseTimer();
                        if (Mathf.Floor(time) == maxTime)
                        {
                            onCounting = false;
                            // A rematch starts only with at least two volunteers; with fewer,
                            // clients leave through SyncRematchTimer instead.
                            if (jumlahRematch > 1)
                            {
                                reference.Child(Room.type).Child(Room.number).Child("rematch").Child("loading").SetValueAsync("true");
                                SetDataRematch();
                            }
                        }
                    }

                }
            }
        }
        else
        {
            uiPanel.panelrematch.SetActive(false);
        }
        
    }
    /// <summary>
    /// Reads the whole room type before each write, so the timer is written only while the room
    /// still exists and FireBaseData has not marked it deleted. This runs on every frame while
    /// counting.
    /// </summary>
    void FbaseTimer()
    {
        FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task =>
        {

            if (task.IsFaulted)
            {
                print("EROR");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;
                if (!fbaseData.deleted)
                {
                    if (snapshot.Child(Room.number).Value != null)
                    {
                        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("time").SetValueAsync(Mathf.Floor(time));
                    }

                }
            }
        });
    }

    /// <summary>
    /// Takes the current number of rematch players as this client's new index: with player0 and
    /// player1 present, it becomes player2. It then writes username, duit and nickname there, sets
    /// isRematch and hides both result panels.
    /// </summary>
    public void SetRematch()
    {
        FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task =>
        {

            if (task.IsFaulted)
            {
                print("EROR");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;
                if (snapshot.Child(Room.number).Value != null)
                {
                    // ChildrenCount is converted to an int by way of its string form.
                    rematchIndex = int.Parse(snapshot.Child(Room.number).Child("rematch").Child("players").ChildrenCount.ToString());
                    Room.rematch = "player" + rematchIndex;
                    reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").Child(Room.rematch).Child("username").SetValueAsync(User.username);
                    reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").Child(Room.rematch).Child("duit").SetValueAsync(User.duit);
                    t.text = User.nickname;
                    reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").Child(Room.rematch).Child("nickname").SetValueAsync(User.nickname);
                    isRematch = true;
                    uiPanel.panelKalah.SetActive(false);
                    uiPanel.panelMenang.SetActive(false);
                }
                
            }
        });
        
        

    }

    /// <summary>
    /// Clears the room's current players node before SettingData builds the rematch player data
    /// from jumlahRematch.
    /// </summary>
    void SetDataRematch()
    {
        reference.Child(Room.type).Child(Room.number).Child("players").RemoveValueAsync();
        setData.SetPlayerRematchData(jumlahRematch);
    }

    /// <summary>
    /// The event's own child is not used; the room type is reread and the player count is
    /// recomputed from it.
    /// </summary>
    void AddRematch(object sender, ChildChangedEventArgs e)
    {
        FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task =>
        {

            if (task.IsFaulted)
            {
                print("EROR");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;
                jumlahRematch = int.Parse(snapshot.Child(Room.number).Child("rematch").Child("players").ChildrenCount.ToString());
            }
        });

    }

    void RemoveRematch(object sender, ChildChangedEventArgs e)
    {
        // Does nothing once the window has closed or when no room type is set.
        if(Mathf.Floor(time) < maxTime && Room.type != null)
        {
            FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task =>
            {
                if (task.IsFaulted)
                {
                    print("EROR");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    if (snapshot.Value != null)
                    {
                        int deleted = -1;

                        // Finds the first empty slot among player0 to player3. When that gap is
                        // below this client's index, the client moves down one slot: if player1
                        // leaves, the client at player2 rewrites its data under player1.
                        for (int i = 0; i < 4; i++)
                        {
                            if (snapshot.Child(Room.number).Child("rematch").Child("players").Child("player" + i).Value == null)
                            {
                                deleted = i;
                                break;
                            }
                        }
                        if (deleted > 0)
                        {
                            if (rematchIndex > deleted)
                            {
                                rematchIndex = rematchIndex - 1;
                                Room.rematch = "player" + rematchIndex;
                                reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").Child(Room.rematch).Child("username").SetValueAsync(User.username);
                                reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").Child(Room.rematch).Child("duit").SetValueAsync(User.duit);
                                reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").Child(Room.rematch).Child("nickname").SetValueAsync(User.nickname);
                            }
                        }
                        // The count is refreshed whether or not this client moved.
                        jumlahRematch = int.Parse(snapshot.Child(Room.number).Child("rematch").Child("players").ChildrenCount.ToString());

                    }

                }
            });
        }
        
    }

    /// <summary>
    /// Every client mirrors the shared seconds on its stopwatch. When the value equals maxTime,
    /// both rematch buttons are hidden, a lone volunteer leaves through OnClickKeluar, and
    /// non-volunteers go to the lobby when two or more volunteered.
    /// </summary>
    void SyncRematchTimer(object sender, ValueChangedEventArgs e)
    {

        if (e.Snapshot.Value != null)
        {
            uiPanel.stopwatchRematch.time = int.Parse(e.Snapshot.Value.ToString());
            uiPanel.stopwatchRematch.maxTime = maxTime;
            if (float.Parse(e.Snapshot.Value.ToString()) == maxTime)
            {

                fbaseData.uiPanel.buttonRematchKalah.SetActive(false);
                fbaseData.uiPanel.buttonRematchMenang.SetActive(false);
                if (jumlahRematch < 2)
                {
                    uiPanel.OnClickKeluar();
                }
                else if (!isRematch)
                {
                    SceneManager.LoadScene("lobby");
                }
            }
        }
    }

    /// <summary>
    /// Resumes from the shared time node, so a client that starts counting late continues from the
    /// room's elapsed seconds rather than from zero.
    /// </summary>
    public void StartTimer()
    {
        if (Room.type != null)
        {
            FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task =>
            {

                if (task.IsFaulted)
                {
                    print("EROR");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    time = int.Parse(snapshot.Child(Room.number).Child("rematch").Child("time").Value.ToString());
                    onCounting = true;
                }
            });
        }
    }

    /// <summary>
    /// Starts the timer when this player's counting flag becomes "true", but only while time is
    /// below maxTime and fewer than two players remain in the game.
    /// </summary>
    void ContinueCounting(object sender, ValueChangedEventArgs e)
    {
        if (time < maxTime)
        {
            if (e.Snapshot.Value != null && fbaseData.sisaPlayer < 2)
            {
                if (e.Snapshot.Value.ToString() == "true")
                {
                    StartTimer();
                }
            }
        }
    }

    void RefuseRematch(object sender, ValueChangedEventArgs e)
    {
        if (e.Snapshot.Value != null)
        {
            // A null node leaves the previous refuse count in place.
            refuseRematch = int.Parse(e.Snapshot.Value.ToString());
        }
    }

    /// <summary>
    /// A missing startRematch node sends the client to the lobby, and "false" is ignored. On
    /// "true", a volunteer unsubscribes, takes its rematch slot as Room.player and loads inroom,
    /// while everyone else goes to the lobby.
    /// </summary>
    void StartRematch(object sender, ValueChangedEventArgs e)
    {

        if (e.Snapshot.Value == null)
        {
            SceneManager.LoadScene("lobby");
        }
        else
        {
            if (e.Snapshot.Value.ToString() == "true")
            {
                if (isRematch)
                {
                    reference.Child(Room.type).Child(Room.number).Child("rematch").Child("startRematch").ValueChanged -= StartRematch;
                    Room.player = Room.rematch;
                    isRematch = false;
                    SceneManager.LoadScene("inroom");
                }
                else
                {
                    SceneManager.LoadScene("lobby");
                }
            }
        }
    }

    /// <summary>
    /// Only volunteers see the loading panel when loading turns "true".
    /// </summary>
    void LoadingRematch(object sender, ValueChangedEventArgs e)
    {
        if (e.Snapshot.Value != null)
        {
            if (e.Snapshot.Value.ToString() == "true")
            {
                if (isRematch)
                {
                    uiPanel.panelLoading.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// When the app is backgrounded during the window, a volunteer stops listening for the start
    /// and deletes its own rematch entry, which fires RemoveRematch on the other clients.
    /// </summary>
    void OnApplicationPause(bool pause)
    {

        if (pause)
        {
            if (isRematch)
            {
                if (time < maxTime)
                {
                    reference.Child(Room.type).Child(Room.number).Child("rematch").Child("startRematch").ValueChanged -= StartRematch;
                    reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").Child(Room.rematch).RemoveValueAsync();
                }

            }



        }
    }

    /// <summary>
    /// Handlers are removed by rebuilding the same paths, so Room.type, Room.number and Room.player
    /// are read again here.
    /// </summary>
    private void OnDisable()
    {
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("startRematch").ValueChanged -= StartRematch;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").ChildAdded -= AddRematch;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("players").ChildRemoved -= RemoveRematch;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("time").ValueChanged -= SyncRematchTimer;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("refuse").ValueChanged -= RefuseRematch;
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("loading").ValueChanged -= LoadingRematch;

        reference.Child(Room.type).Child(Room.number).Child("players").Child(Room.player).Child("counting").ValueChanged -= ContinueCounting;
    }
}
