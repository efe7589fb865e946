/*
 * Displays and sends the chat with one friend, and handles removing that friend. FriendButton
 * calls ShowMessage with the friend's chat key, message count and list index. ShowMessage stores
 * them, hides the existing bubbles, reads the whole "chat" node and reuses or creates one
 * ChatComponent per message, stacked 24 units apart. SendChat writes a new entry under the stored
 * key at the stored count. DeleteFriend posts the key to the server and then asks FriendList to
 * rebuild. A static instance gives other scripts access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Database;
using Firebase.Extensions;

public class ChatRoom : MonoBehaviour
{
    public ScrollDrag scrolldrag;
    public GameObject panelDeleteFriend;
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened ChatRoom.
    /// </summary>
    public static ChatRoom instance = null;

    public Text chatRoomName;
    public InputField sendChatText;
    public List<ChatComponent> chatHistory = new List<ChatComponent>();
    public ChatComponent chatPrefab;
    public RectTransform content;
    private DatabaseReference reference;
    private int chatCount;
    private int friendIndex;

    private string username;
    private string friendID;

    private string nickname;
    private bool s = true;

    void Awake()
    {
        instance = this;
        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance,
            "https://YOUR-FIREBASE-PROJECT.firebaseio.com/");
        // Set the database base reference for the current scene.
        reference = FirebaseDatabase.DefaultInstance.RootReference;
        // Text typed into the send box is capped at 32 characters.
        sendChatText.characterLimit = 32;
    }

    public void ShowMessage(string ID, string name, string nick, int count, List<string> from, List<string> msg, int index)
    {
        chatRoomName.text = nick;
        username = name;
        nickname = nick;
        chatCount = count;
        friendID = ID;
        friendIndex = index;
        scrolldrag.onDrag = false;
        // Hides every bubble first, so a shorter conversation doesn't leave the previous friend's
        // extra bubbles showing.
        for (int i = 0; i < content.gameObject.transform.childCount; i++)
        {
            content.gameObject.transform.GetChild(i).gameObject.SetActive(false);
        }

        // With a count of 0 the bubbles stay hidden and no read is made.
        if (chatCount > 0)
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
                        content.sizeDelta = new Vector2(3.18f,24);
                        float newY = -12;
                        for (int i = 0; i < chatCount; i++)
                        {
                            // Bubbles are reused: a new one is instantiated only when the index
                            // reaches the current child count. This relies on chatHistory holding
                            // the content's children in the same order. Example: 3 children and 5
                            // messages create bubbles at indices 3 and 4.
                            if (i == content.gameObject.transform.childCount)
                            {
                                chatHistory.Add(Instantiate(chatPrefab, content.gameObject.transform));
                            }

                            chatHistory[i].text.text = snapshot.Child(friendID).Child(i.ToString()).Child("message")
                                .Value.ToString();
                            // A message counts as this player's own when its from value equals the
                            // logged-in username, and that flag picks the bubble's side.
                            if (snapshot.Child(friendID).Child(i.ToString()).Child("from").Value.ToString() ==
                                User.username)
                            {
                                chatHistory[i].from = true;
                            }
                            else
                            {
                                chatHistory[i].from = false;
                            }

                            // Y starts at -12 and drops 24 per message, so messages 0, 1 and 2 sit
                            // at -12, -36 and -60.
                            chatHistory[i].posY = newY;
                            content.gameObject.transform.GetChild(i)
                                .gameObject.SetActive(true);
                            newY -= 24;
                        }
                        // The content height becomes 24 per message so the scroll area fits the
                        // list; for example, 5 messages give 120.
                        content.sizeDelta = new Vector2(3.18f,24*chatCount);
                    }
                });
        }
    }

    public void SendChat()
    {
        // Empty input sends nothing. The entry key is chatCount from the last ShowMessage call,
        // and from and message are written as two separate requests.
        if (!string.IsNullOrEmpty(sendChatText.text))
        {
            reference.Child("chat").Child(friendID).Child(chatCount.ToString()).Child("from")
                .SetValueAsync(User.username);
            reference.Child("chat").Child(friendID).Child(chatCount.ToString()).Child("message")
                .SetValueAsync(sendChatText.text);
            sendChatText.text = string.Empty;
        }
    }

    public void ButtonPanelDeleteFriend()
    {
        // The panel opens only when the friend list is non-empty and ShowMessage has already
        // selected a friend.
        if (FriendList.instance.friendButton.Count>0 && friendID!=null)
        {
            panelDeleteFriend.SetActive(true);
            // The friend's nickname goes into the Text two levels down in the panel's hierarchy.
            panelDeleteFriend.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = nickname;
        }
       
    }

    public void ButtonCancelDeleteFriend()
    {
        panelDeleteFriend.SetActive(false);
    }

    public void ButtonDeleteFriend()
    {
        StartCoroutine(DeleteFriend());
        
    }
    IEnumerator DeleteFriend()
    {
        String url = "http://game-server.example/php/DeleteFriend.php";
        WWWForm form = new WWWForm();
        form.AddField("friendIDPost", friendID);

        WWW getData = new WWW(url, form);
        // The reply isn't read; the steps below run once the request finishes.
        yield return getData;

        panelDeleteFriend.SetActive(false);
        // Removes the entry at friendIndex, which is the button's sibling index when it was
        // clicked, then reloads the list for the logged-in user.
        FriendList.instance.friendButton.Remove(FriendList.instance.friendButton[friendIndex]);
        StartCoroutine(FriendList.instance.ShowFriend(User.username));
    }
}
