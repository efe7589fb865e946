/*
 * Stands for one friend in the friend list and feeds ChatRoom with that friend's chat. Awake wires
 * the click handler. Start colours the button, and SetData makes sure the friend's chat node
 * exists before subscribing to ChildAdded on it. Each added child triggers GetMessage, which
 * rereads the chat and rebuilds the count and the from and msg lists; it refreshes ChatRoom when
 * this button is selected. A click makes this the only selected button and sends its data to
 * ShowMessage.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Extensions;

public class FriendButton : MonoBehaviour
{
    private Text nameText;
    public string friendUsername;
    public string friendNickname;
    public string friendID;
    /// <summary>
    /// Number of children under the friend's chat node as of the last GetMessage; it is passed to
    /// ChatRoom as the message count.
    /// </summary>
    private int chatCount;
    private List<String> msg = new List<string>();
    private List<string> from = new List<string>();
    private DatabaseReference reference;
    /// <summary>
    /// Selection flag that Update repaints from every frame, so a colour set directly elsewhere
    /// lasts only until the next frame.
    /// </summary>
    public bool onActive = false;
    private Image thisButtonImage;
    public Image colorButton;
    public Image colorButton2;
    private Button button;

    void Awake()
    {
        thisButtonImage = GetComponent<Image>();
        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance,
            "https://YOUR-FIREBASE-PROJECT.firebaseio.com/");
        // Set the database base reference for the current scene.
        reference = FirebaseDatabase.DefaultInstance.RootReference;
        // The name label is the button's third child, at index 2.
        nameText = transform.GetChild(2).GetComponent<Text>();
        button = GetComponent<Button>();
        button.onClick.AddListener(ButtonShowMessage);
    }  
    void Start()
    {
        // Sets the starting colour by list position; after that, Update recolours from onActive.
        if (transform.GetSiblingIndex()==0)
        {
            thisButtonImage.color = colorButton.color;
        }
        else
        {
            thisButtonImage.color = colorButton2.color;
        }
        nameText.text = friendNickname;
        SetData();
    }

    private void Update()
    {
        if (onActive)
        {
            thisButtonImage.color = colorButton.color;
        }
        else
        {
            thisButtonImage.color = colorButton2.color;
        }
    }

    void ButtonShowMessage()
    {
        // Deselects every listed button, including this one, before selecting this one.
        for (int i = 0; i < FriendList.instance.friendButton.Count; i++)
        {
            FriendList.instance.friendButton[i].thisButtonImage.color = colorButton2.color;
            FriendList.instance.friendButton[i].onActive = false;
        }   
        thisButtonImage.color = colorButton.color;
        onActive = true;
        Message();
    }
    void SetData()
    {
        FirebaseDatabase.DefaultInstance
            .GetReference("chat")
            .GetValueAsync().ContinueWithOnMainThread(task =>
            {
                if (task.IsFaulted)
                {
                    print("EROR");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    
                    // A friend with no chat node gets the value 0 before the listener is attached.
                    if (snapshot.Child(friendID).Value==null)
                    {
                        reference.Child("chat").Child(friendID).SetValueAsync(0);
                    }
                    // Firebase raises ChildAdded once for each child already present and again for
                    // each new one, so GetMessage runs once per existing message on startup.
                    reference.Child("chat").Child(friendID).ChildAdded+=GetMessage;
                } 
            });
    }

    void OnDestroy()
    {
        // Detaches the listener so a destroyed button isn't called back.
        reference.Child("chat").Child(friendID).ChildAdded -= GetMessage;
    }

    public void Message()
    {
        // The sibling index doubles as the friend's index, which ChatRoom uses to remove this
        // entry from FriendList.friendButton; that needs the sibling order to match the list
        // order.
        ChatRoom.instance.ShowMessage(friendID,friendUsername,friendNickname,chatCount,from,msg,transform.GetSiblingIndex());
    }
    void GetMessage(object sender, ChildChangedEventArgs e)
    {
        FirebaseDatabase.DefaultInstance
            .GetReference("chat")
            .GetValueAsync().ContinueWithOnMainThread(task =>
            {
                if (task.IsFaulted)
                {
                    print("EROR");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    // Reads the entries under keys "0" to count - 1; keys 0, 1 and 2 give a count
                    // of 3 and three entries in each list.
                    chatCount = int.Parse(snapshot.Child(friendID).ChildrenCount.ToString());
                    from.Clear();
                    msg.Clear();
                    for (int i = 0; i < chatCount; i++)
                    {
                        from.Add(snapshot.Child(friendID).Child(i.ToString()).Child("from").Value.ToString());
                        msg.Add(snapshot.Child(friendID).Child(i.ToString()).Child("message").Value.ToString());
                    }

                    // On a new message, only the selected friend's chat is redrawn.
                    if (onActive)
                    {
                        Message();
                    }
                }
            });

    }
}
