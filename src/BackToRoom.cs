/*
 * Rejoins a game the local user left unfinished. On start it reads the entire database once and
 * walks every room type, room and seat. A seat matches when its username equals User.username, its
 * win is the string "null" and the room's statusbermain is "true". For a match it fills the Room
 * statics and loads the inroom scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Unity.Editor;
using Firebase.Database;
using Firebase;
using UnityEngine.SceneManagement;
using Firebase.Extensions;

public class BackToRoom : MonoBehaviour
{
    DatabaseReference reference;

    void Awake()
    {
        FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://card-rooms.example/");
        reference = FirebaseDatabase.DefaultInstance.RootReference;
    }

    // Start is called before the first frame update
    void Start()
    {
        ToRoom();
    }

    void ToRoom()
    {
        FirebaseDatabase.DefaultInstance.RootReference.GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted)
            {
                print("EROR");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;

                // A root that is not a dictionary, such as an empty database, becomes an empty
                // map, so the loops find nothing.
                Dictionary<string, object> datas = snapshot.Value as Dictionary<string, object> ?? new Dictionary<string, object>();

                // Top-level keys are used as room types, their children as rooms, and each room's
                // players children as seats, the same Room.type/number/player path the game uses.
                foreach (KeyValuePair<string, object> pair in datas)
                {
                    foreach (DataSnapshot room in snapshot.Child(pair.Key).Children)
                    {
                        foreach (DataSnapshot seat in snapshot.Child(pair.Key).Child(room.Key).Child("players").Children)
                        {
                            string userNamePlayers = snapshot.Child(pair.Key).Child(room.Key).Child("players").Child(seat.Key).Child("username").Value.ToString();
                            string winPlayers = snapshot.Child(pair.Key).Child(room.Key).Child("players").Child(seat.Key).Child("win").Value.ToString();
							string bermainnya = snapshot.Child(pair.Key).Child(room.Key).Child("statusbermain").Value.ToString();
							if (userNamePlayers != null && winPlayers != null && bermainnya != null)
                            {
                                // The loops do not stop at a match, so each matching seat
                                // overwrites the Room fields and calls LoadScene again.
                                if (userNamePlayers == User.username && winPlayers == "null" && bermainnya == "true")
                                {
                                    //menerukan room yang sedang dimainkan 
                                    Room.type = pair.Key;
                                    Room.number = room.Key;
                                    Room.player = seat.Key;
                                    Room.balik = true;

                                    SceneManager.LoadScene("inroom");
                                }
                            }
                        }
                    }
                }

            }
        });
    }
}
