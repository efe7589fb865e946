/*
 * Drives the in-game win, lose, quit, rematch and add-friend panels and handles leaving a match.
 * Each frame, Update lets the quit and rematch images react only while no win or lose panel is
 * showing, and Escape opens the quit panel. Leaving after a result goes through OnClickKeluar,
 * which may tear down the shared room in the Firebase database. Leaving mid-game goes through
 * OnClickQuitFromGame, which reads the room type node first and hands the snapshot to Quitting.
 * ShowPanelAddFriend must run before ButtonAddFriend, because it stores the button and username
 * that the AddFriend coroutine later uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
using Firebase;
using Firebase.Extensions;

public class UiPanel : MonoBehaviour
{
    public Timer timer;

    public UnityEngine.UI.Image panelQuit;
    public GameObject panelMenang;
    public GameObject panelLoading;
    public GameObject panelKalah;
    public GameObject panelAddFriend;

    public GameObject buttonRematchKalah;
    public GameObject buttonRematchMenang;
    GameObject buttonAddFriend;

    public UnityEngine.UI.Image panelImageRematch;

    public Stopwatch stopwatchRematch;
    public GameObject textRematch;
    public GameObject panelrematch;

    Rematch rematch;
    FireBaseData fbaseData;
    DatabaseReference reference;
    string usernameFriend;

    /// <summary>
    /// Rematch and FireBaseData are fetched from this same GameObject, so both components must sit
    /// beside this one.
    /// </summary>
    void Awake()
    {
        rematch = GetComponent<Rematch>();
        fbaseData = GetComponent<FireBaseData>();
        reference = FirebaseDatabase.DefaultInstance.RootReference;

    }

    // Start is called before the first frame update
    void Start()
    {
        panelMenang.SetActive(false);
        panelKalah.SetActive(false);
        panelQuit.gameObject.SetActive(false);
        
    }

    // Update is called once per frame
    void Update()
    {
        // Only the Image component is toggled, not its GameObject, so the quit image ignores input
        // while a result panel or the rematch image is up.
        if(panelKalah.activeInHierarchy == false && panelMenang.activeInHierarchy == false && panelImageRematch.gameObject.activeInHierarchy == false)
        {
            panelQuit.enabled = true;
      
        }
        else
        {
            panelQuit.enabled = false;
            
        }
        if (panelKalah.activeInHierarchy == false && panelMenang.activeInHierarchy == false)
        {
            panelImageRematch.enabled = true;
        }
        else
        {
            panelImageRematch.enabled = false;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnClickQuitMenu();
        }
    }

    public void OnClickKeluar()
    {
        Sound.instance.click.Play();
        // The count includes this player's own refusal; for example, with refuseRematch at 2 and
        // jumlahPlayer at 4, refuse becomes 3, which meets jumlahPlayer - 1.
        int refuse = Turn.instance.rematch.refuseRematch + 1;

        // With fewer than two active players the room is torn down at once: its own node is
        // removed when several rooms of this type exist, otherwise the whole type node is reset to
        // "0".
        if(timer.activePlayer.Count < 2)
        {
            if (RoomCount.instance.count > 1)
            {
                reference.Child(Room.type).Child(Room.number).RemoveValueAsync();
            }
            else
            {
                reference.Child(Room.type).SetValueAsync("0");
            }
        }
        else
        {
            // With a full table, only the player whose refusal completes the count after the game
            // has ended removes the room, and only if it is not already marked deleted.
            if(refuse >= fbaseData.jumlahPlayer - 1 && Turn.instance.endGame && fbaseData.deleted == false)
            {
                if (RoomCount.instance.count > 1)
                {
                    reference.Child(Room.type).Child(Room.number).RemoveValueAsync();
                }
                else
                {
                    reference.Child(Room.type).SetValueAsync("0");
                }
            }
        }


        // The refusal count is published for the other clients only while the room is not marked
        // deleted.
        if(fbaseData.deleted == false)
        {
            reference.Child(Room.type).Child(Room.number).Child("rematch").Child("refuse").SetValueAsync(refuse);
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene("lobby");
    }

    public void OnClickQuitFromGame()
    {
        Sound.instance.click.Play();
        // ContinueWithOnMainThread runs the callback on Unity's main thread, so Quitting can load
        // a scene; a failed read only logs, and the player stays in the match.
        FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task => {
            if (task.IsFaulted)
            {
                print("EROR");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;
                Quitting(snapshot);
            }
        });
    }

    private void Quitting(DataSnapshot snapshot)
    {
        Sound.instance.click.Play();
        Turn.instance.QuitFromGame(Room.player);

        // The string "null" means no result is recorded yet, so quitting records a loss for this
        // player before leaving.
        if (fbaseData.win == "null")
        {
            fbaseData.WinOrLose(Room.player,"false",snapshot);
        }

        UnityEngine.SceneManagement.SceneManager.LoadScene("lobby");
    }

    public void OnClickCancel()
    {
        Sound.instance.click.Play();
        panelQuit.gameObject.SetActive(false);
    }

    public void OnClickQuitMenu()
    {
        Sound.instance.click.Play();
        panelQuit.gameObject.SetActive(true);
    }

    public void OnClickRematch()
    {
        Sound.instance.click.Play();
        rematch.SetRematch();
    }

    public void ButtonAddFriend()
    {
        StartCoroutine(AddFriend());
    }
    public void ButtonCancelAddFriend()
    {
        panelAddFriend.SetActive(false);
    }

    public void ShowPanelAddFriend(GameObject button, string username)
    {
        panelAddFriend.SetActive(true);
        buttonAddFriend = button;
        usernameFriend = username;
        panelAddFriend.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "Add " + username + " As Friend ?";
    }

    IEnumerator AddFriend()
    {
        string url = "http://game-server.example/php/AddFriend.php";

        WWWForm form = new WWWForm();
        form.AddField("usernamePost", User.username);
        form.AddField("usernameFriend", usernameFriend);
        Debug.Log(usernameFriend);
        WWW getData = new WWW(url, form);
        yield return getData;

        // The button and panel are hidden once the request finishes, whatever the server answered.
        buttonAddFriend.SetActive(false);
        panelAddFriend.SetActive(false);
    }
}
