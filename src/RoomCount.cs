/*
 * Keeps count equal to the number of children under the current room type node in the database.
 * Whenever a child is added or removed, it rereads the whole node and stores its ChildrenCount.
 * Listeners are attached in OnEnable and detached in OnDisable, and instance points at the most
 * recently enabled copy.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
using Firebase.Extensions;

public class RoomCount : MonoBehaviour
{
    private DatabaseReference reference;

    /// <summary>
    /// Hidden from the Inspector; UpdateCount writes it.
    /// </summary>
    [HideInInspector]
    public int count;

    public static RoomCount instance;

    private void OnEnable()
    {
        instance = this;
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://game-database.example/");
        // Room.type must be set before this object is enabled; the reference stays fixed to that
        // type until the next OnEnable.
        reference = FirebaseDatabase.DefaultInstance.RootReference.Child(Room.type);
        reference.ChildAdded += UpdateCount;
        reference.ChildRemoved += UpdateCount;
    }

    void UpdateCount(object obj, ChildChangedEventArgs e)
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
                count = int.Parse(snapshot.ChildrenCount.ToString());
            }


        });
    }

    private void OnDisable()
    {
        reference.ChildAdded -= UpdateCount;
        reference.ChildRemoved -= UpdateCount;
    }
}
