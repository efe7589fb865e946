/*
 * Shows an add-friend button only when the server reports that the logged-in user and a given
 * username are not already friends, and opens the add-friend panel when it is clicked. CheckFriend
 * runs as a coroutine and posts both names; the reply sets the button's visibility, and the
 * remembered username is later handed to UiPanel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AddFriend : MonoBehaviour
{
    private UiPanel uiPanel;
    private string usernameFriend;
    
    void Start()
    {
        // Stays hidden until CheckFriend decides whether to show it.
        gameObject.SetActive(false);
        uiPanel = GameObject.Find("_GameManager").GetComponent<UiPanel>();
    }

    public IEnumerator CheckFriend(String username)
    {
        // The name "BOT" skips the request and keeps the button hidden.
        if (username != "BOT")
        {
            usernameFriend = username;

            String url = "http://game-server.example/php/CheckFriend.php";
            WWWForm form = new WWWForm();
            form.AddField("usernamePost", User.username);
            form.AddField("usernameFriend", usernameFriend);

            WWW getData = new WWW(url, form);
            yield return getData;

            // Only the exact reply "true" hides the button; any other reply, including an empty
            // one, shows it.
            if (getData.text == "true")
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                GetComponent<Button>().onClick.AddListener(ButtonAddFriend);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void ButtonAddFriend()
    {
        // Clicks are ignored while the panel is already open.
        if (!uiPanel.panelAddFriend.activeInHierarchy)
        {
            uiPanel.ShowPanelAddFriend(gameObject, usernameFriend);
        }
    }
    
}
