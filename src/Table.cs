/*
 * Keeps the room list UI in step with the rooms stored under one type node in Firebase Realtime
 * Database. OnEnable clears old entries and attaches UpdateRoom to child additions and removals
 * under fbasePlayer.typeRoom, and OnDisable detaches it, so typeRoom must not change while the
 * object is enabled. UpdateRoom re-reads the whole node, rebuilds one list entry per room that has
 * statusbermain, and deletes rooms without it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
using Firebase.Unity.Editor;
using Firebase.Extensions;

public class Table : MonoBehaviour
{
    DatabaseReference reference;
    public FireBasePlayer fbasePlayer;

    void OnEnable()
    {
        FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance, "https://game-project.example/");
        reference = FirebaseDatabase.DefaultInstance.RootReference;

        int rooms = fbasePlayer.roomList.transform.childCount;
        // Walks the children from last down to index 1 and destroys only active ones, so the first
        // child and any inactive child are kept.
        for (int i = rooms - 1; i > 0; i--)
        {
            if (fbasePlayer.roomList.transform.GetChild(i).gameObject.activeInHierarchy)
            {
                Destroy(fbasePlayer.roomList.transform.GetChild(i).gameObject);
            }
        }

        // ChildAdded also fires once for each room already stored, so UpdateRoom runs once per
        // existing room at enable, and each run rebuilds the full list.
        reference.Child(fbasePlayer.typeRoom).ChildAdded += (UpdateRoom);
        reference.Child(fbasePlayer.typeRoom).ChildRemoved += (UpdateRoom);
    }

    public void UpdateRoom(object sender, ChildChangedEventArgs e)
    {

        FirebaseDatabase.DefaultInstance.GetReference(fbasePlayer.typeRoom).GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted)
            {
                print("EROR");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;

                int rooms = fbasePlayer.roomList.transform.childCount;
                for (int i = rooms - 1; i > 0; i--)
                {
                    if (fbasePlayer.roomList.transform.GetChild(i).gameObject.activeInHierarchy)
                    {
                        Destroy(fbasePlayer.roomList.transform.GetChild(i).gameObject);
                    }
                }

                // The count includes rooms without statusbermain and is used below to choose
                // between deleting one room and resetting the node.
                fbasePlayer.jumlahroom = int.Parse(snapshot.ChildrenCount.ToString());
                float height = 32f;
                float allHeight = 0;

                foreach (DataSnapshot room in snapshot.Children)
                {
                    if (snapshot.Child(room.Key).Child("statusbermain").Value != null)
                    {
                        // Entries stack downward 32 units apart, the first at 0 and the next at
                        // -32, and the parent grows to 32 times the entry count.
                        height = height - 32f;
                        allHeight = allHeight + 32f;
                        // The prefab asset itself is configured before each Instantiate, so each
                        // copy takes that room's key.
                        fbasePlayer.uimgrScript.PrefabsRoomList.GetComponent<RoomList>().uimgrScript = fbasePlayer.uimgrScript;
                        fbasePlayer.uimgrScript.PrefabsRoomList.GetComponent<RoomList>().typeRoom = fbasePlayer.typeRoom;
                        fbasePlayer.uimgrScript.PrefabsRoomList.GetComponent<RoomList>().roomNumber = room.Key;
                        fbasePlayer.uimgrScript.PrefabsRoomList.GetComponent<RectTransform>().position = new Vector2(0, height);
                        fbasePlayer.uimgrScript.ParrentRoomList.GetComponent<RectTransform>().sizeDelta = new Vector2(0, allHeight);
                        Instantiate(fbasePlayer.uimgrScript.PrefabsRoomList, fbasePlayer.uimgrScript.ParrentRoomList);
                    }
                    else
                    {
                        // A room without statusbermain is removed, which fires ChildRemoved and
                        // another rebuild; when it is the only child, the whole type node is set
                        // to the string 0 instead.
                        if (fbasePlayer.jumlahroom > 1)
                        {
                            Debug.Log("a");
                            fbasePlayer.x.text = "a";
                            reference.Child(fbasePlayer.typeRoom).Child(room.Key).RemoveValueAsync();
                        }
                        else
                        {
                            Debug.Log("a1");
                            fbasePlayer.x.text = "a1";
                            reference.Child(fbasePlayer.typeRoom).SetValueAsync("0");
                        }
                    }
                }
            }
        });
    }

    void OnDisable()
    {
        reference.Child(fbasePlayer.typeRoom).ChildAdded -= (UpdateRoom);
        reference.Child(fbasePlayer.typeRoom).ChildRemoved -= (UpdateRoom);
    }
}
