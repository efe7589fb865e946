/*
 * Rebuilds a list of friend buttons each time the object is enabled. It posts the current
 * User.username to the server, destroys every existing child under friendContent, and creates one
 * prefab instance for each group of three semicolon-separated fields in the reply. The first
 * button is marked active and its Message method is called. instance points at the most recently
 * awakened copy.
 */
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using FB = Facebook.Unity.FB;

public class FriendList : MonoBehaviour
{
    public static FriendList instance;
    public GameObject friendContent;
    public GameObject friendPrefab;

    public List<FriendButton> friendButton;

    private void Awake()
    {
        instance = this;
    }
    private void OnEnable()
    {
        StartCoroutine(ShowFriend(User.username));
    }
    public IEnumerator ShowFriend(string username)
    {
        string url = "http://game-server.example/php/FriendList.php";
        WWWForm form = new WWWForm();
        form.AddField("usernamePost", username);

        WWW getData = new WWW(url, form);
        yield return getData;

        string[] friend = getData.text.Trim().Split(';');
        int posY = -12;
        int j = 0;
        int childCount = friendContent.transform.childCount;
        if(childCount>0)
        {
            // Walks the current children from the last index down and destroys each one before the
            // new rows are created.
            for (int i = childCount - 1; i >= 0; i--)
            {
                Destroy(friendContent.transform.GetChild(i).gameObject);
            }
        }

        friendButton.Clear();
        // Integer division drops a trailing partial record: seven fields make two buttons and the
        // seventh is ignored. Each record is id, username and nickname, read through j, which
        // steps by 3.
        for (int i = 0; i < friend.Length / 3; i++)
        {
            GameObject fd = Instantiate(friendPrefab, friendContent.transform);
            RectTransform frd = fd.GetComponent<RectTransform>();
            FriendButton frdBTN = fd.GetComponent<FriendButton>();
            friendButton.Add(frdBTN);
            frd.sizeDelta = new Vector2(250f, 21.7f);
            // Rows start at y -12 and step down 23 units, so the third row sits at -58.
            frd.localPosition = new Vector3(126, posY, 0);
            frdBTN.friendID = friend[j];
            frdBTN.friendUsername = friend[j + 1];
            frdBTN.friendNickname = friend[j + 2];
            posY = posY - 23;
            j = j + 3;

            if (i == 0)
            {
                frdBTN.onActive = true;
                frdBTN.Message();
            }
            fd.SetActive(true);
        }
    }
}
