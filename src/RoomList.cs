/*
 * Handles one room row in the lobby list. Awake wires the row's button to the room-entry handler,
 * and Start writes the room number into the row's first child label. On click, unless the waiting
 * panel is open, it reads the room type's node from the database. If the room is not playing and
 * has a free seat, it records the room and seat in Room's static fields and has SettingData write
 * this player into that seat.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Database;
using Firebase.Extensions;

public class RoomList : MonoBehaviour
{
    public UiMgrLobby uimgrScript;
    public string typeRoom;
    public string roomNumber;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClickRoom);
    }

    void Start()
    {
        // The label must be the first child; the RoomRow template in Scenes puts it there.
        transform.GetChild(0).GetComponent<Text>().text = roomNumber;
    }

    //masuk ke room yang dipilih
    void OnClickRoom()
    {
        // While the waiting panel is open, clicks on room rows do nothing.
        if (!uimgrScript.panelWaiting.activeInHierarchy)
        {
            Sound.instance.click.Play();
            FirebaseDatabase.DefaultInstance
                .GetReference(typeRoom)
                .GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    if (task.IsFaulted)
                    {
                        print("EROR");
                    }
                    else if (task.IsCompleted)
                    {
                        DataSnapshot room = task.Result.Child(roomNumber);
                        // ChildrenCount is converted through text to an int. With seats player0
                        // and player1 taken, pemain is 2.
                        int pemain = int.Parse(room.Child("players").ChildrenCount.ToString());
                        //room belum bermain dan masih ada kursi kosong
                        if (room.Child("statusbermain").Value != null && room.Child("statusbermain").Value.ToString() == "false"
                            && pemain < int.Parse(room.Child("totalPlayer").Value.ToString()))
                        {
                            Room.type = typeRoom;
                            Room.number = roomNumber;
                            // The new seat is named after the current count, so in the example
                            // above this player takes "player2".
                            Room.player = "player" + pemain;
                            SettingData.instance.SetPlayerData(typeRoom, roomNumber);
                        }
                    }
                });
        }
    }
}
