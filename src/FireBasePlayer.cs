/*
 * Creates rooms from the lobby. Start clears the static Room selection and prepares the database
 * root. OnClickCreate finds the first free numbered slot under the chosen room type, writes the
 * room's starting fields there and records the slot in Room before calling SettingData.
 * EnterRoom's loading panel is shown while the read is in progress. Update copies the current
 * nickname into a label every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Database;
using UnityEngine.SceneManagement;
using Button = UnityEngine.UI.Button;
using Firebase.Extensions;

public class FireBasePlayer : MonoBehaviour
{
    public GameObject roomList;
    public int roomNumber;
    /// <summary>
    /// Bounds the search in CreateRoom, which tries room numbers 1 through jumlahroom + 1.
    /// </summary>
    public int jumlahroom;
    public Text LogText;
    public Text JumlahRoomText;
    public Text t;
    public Text p;
    public Text n;
    public Text m;
    public Text x;
    public DatabaseReference reference;
    public UiMgrLobby uimgrScript;
    private EnterRoom enterRoom;
    private string sceneName;

    public string typeRoom;
    
    void Start()
    {
        // Clears any earlier room choice, so the lobby starts with no room selected.
        Room.player = null;
        Room.type = null;
        Room.number = null;
        enterRoom = GetComponent<EnterRoom>();
        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance,
            "https://YOUR-FIREBASE-PROJECT.firebaseio.com/");

        // Set the database base reference for the current scene.
        reference = FirebaseDatabase.DefaultInstance.RootReference;
        sceneName = SceneManager.GetActiveScene().name;
    }

    private void Update()
    {
        m.text = User.nickname;
    }

    public void CheckRoom(string type)
    {
        typeRoom = type;
    }

    public void OnClickCreate(string roomtype, int jumlah)
    {
        print("jumlah room saat ini "+jumlahroom);
        CreateRoom(jumlah,roomtype);
    }
    
    void CreateRoom(int jumlahPemain,string roomtype)
    {
        enterRoom.panelLoading.SetActive(true);
        FirebaseDatabase.DefaultInstance
            .GetReference(roomtype)
            .GetValueAsync().ContinueWithOnMainThread(task =>
            {
                // A failed read hides the loading panel and creates nothing.
                if (task.IsFaulted)
                {
                    print("EROR");
                    enterRoom.panelLoading.SetActive(false);
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    // Room numbers start at 1, and the first number with no value is taken. With
                    // jumlahroom 3 and rooms 1 and 2 in use, room 3 is created; if every number
                    // tried is in use, nothing is written.
                    for (int i = 1; i <= jumlahroom+1; i++)
                    {
                        if (snapshot.Child(i.ToString()).Value == null)
                        {
                            Room.number = i.ToString();
                            Room.type = roomtype;
                            // The creator always takes slot player0.
                            Room.player = "player0";
                            // taruhan is 100 for "small", 250 for "medium" and 500 for any other
                            // type.
                            int taruhan = 0;
                            if (Room.type == "small")
                            {
                                taruhan = 100;
                            }
                            else if (Room.type == "medium")
                            {
                                taruhan = 250;
                            }
                            else
                            {
                                taruhan = 500;
                            }
                            reference.Child(roomtype).Child(i.ToString()).Child("statusbermain").SetValueAsync("false");
                            reference.Child(roomtype).Child(i.ToString()).Child("totalPlayer").SetValueAsync(jumlahPemain);
                            reference.Child(roomtype).Child(i.ToString()).Child("startGame").SetValueAsync("false");
                            reference.Child(roomtype).Child(i.ToString()).Child("taruhan").SetValueAsync(taruhan);
                            reference.Child(roomtype).Child(i.ToString()).Child("privasi").SetValueAsync("false");
                            reference.Child(roomtype).Child(i.ToString()).Child("master").SetValueAsync(User.nickname);
                            // players starts as the value "0"; SetPlayerData then receives the
                            // same type and room number that Room now holds.
                            reference.Child(roomtype).Child(i.ToString()).Child("players").SetValueAsync("0");
                            SettingData.instance.SetPlayerData(roomtype,i.ToString());
                            enterRoom.panelLoading.SetActive(false);
                            print("SUKSES MEMBUAT ROOM "+i);
                            // Stops after the first free number, so each call creates at most one
                            // room.
                            break;
                        }
                    }
                }
            });
    }
}
