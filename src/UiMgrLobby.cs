/*
 * Handles the lobby screen's buttons by switching panels on and off, and several handlers refuse
 * to act while another panel such as the shop or settings is open. Picking a small, medium or big
 * table clears the static Room fields, stores the size in roomType and asks FBSscript.CheckRoom
 * for rooms. OnClickCreateRoom then passes that size and the count shown in jumlahText to
 * FBSscript.OnClickCreate. The mute flag lives in PlayerPrefs and Update mirrors it into check
 * every frame, while a nickname change runs as a coroutine that posts a form and shows the reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UiMgrLobby : MonoBehaviour
{
    public GameObject CanvasMenu;
    public GameObject check;
    public GameObject buttonChangeNickname;
    public GameObject panelLogout;
    public GameObject panelQuit;
    public GameObject PanelTableList;
    public GameObject PanelRoomList;
    public GameObject panelJumlahPemain;
    public GameObject panelWaiting;
    public GameObject panelShop;
    public GameObject panelBeliDuit;
    public GameObject panelSetting;
    public GameObject panelSocial;
    public GameObject panelChangeNickname;
    public GameObject panelNickanameTaken;
    public GameObject PrefabsRoomList;
    public Button min;
    public Button plus;
    public Transform ParrentRoomList;
    public Text jumlahText;
    public InputField inputChangeNickname;
    /// <summary>
    /// Set only by the three table buttons; if OnClickCreateRoom runs before any of them, null is
    /// passed on.
    /// </summary>
    string roomType;
    public FireBasePlayer FBSscript;

    // Start is called before the first frame update
    void Start()
    {
        PanelTableList.SetActive(true);
        panelJumlahPemain.SetActive(false);
        PanelRoomList.SetActive(false);
        panelSocial.SetActive(false);
        // The change-nickname button stays visible only when User.loginFB is true and
        // User.username equals User.nickname.
        if (User.loginFB)
        {
            if (User.username != User.nickname)
            {
                buttonChangeNickname.SetActive(false);
            }
        }
        else
        {
            buttonChangeNickname.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // GetInt returns 0 for a missing key, so a fresh install counts as unmuted and check stays
        // hidden; any nonzero value shows it.
        int mute = PlayerPrefs.GetInt("mute");
        if (mute == 0)
        {
            check.SetActive(false);
        }
        else
        {
            check.SetActive(true);
        }

        // Escape only opens the quit panel; leaving the application still needs ButtonQUit.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            panelQuit.SetActive(true);
        }
    }

    public void OnClickJumlah()
    {
        FBSscript.x.text = " ";
        // The count panel opens only while panelWaiting is not active.
        if (!panelWaiting.activeInHierarchy)
        {
           
            Sound.instance.click.Play();
            panelJumlahPemain.SetActive(true);
        }
        
    }

    public void OnClickBack()
    {
        Sound.instance.click.Play();
        panelJumlahPemain.SetActive(false);
    }

    public void OnClickRoomSmall()
    {
        // Ignored while the shop, panelBeliDuit or setting panel is open. Room.player, Room.number
        // and Room.type are cleared first, so no value from a previous room is left in them when
        // CheckRoom runs.
        if (!panelShop.activeInHierarchy && !panelBeliDuit.activeInHierarchy && !panelSetting.activeInHierarchy)
        {
            Room.noRematch = false;
            Sound.instance.click.Play();
            Room.player = null;
            Room.number = null;
            Room.type = null;
            roomType = "small";
            FBSscript.CheckRoom(roomType);
            PanelTableList.SetActive(false);
            PanelRoomList.SetActive(true);
        }

    }

    public void OnClickRoomMedium()
    {
        if (!panelShop.activeInHierarchy && !panelBeliDuit.activeInHierarchy && !panelSetting.activeInHierarchy)
        {
            // Same flow as OnClickRoomSmall, with roomType "medium".
            Room.noRematch = false;
            Sound.instance.click.Play();
            Room.player = null;
            Room.number = null;
            Room.type = null;
            roomType = "medium";
            FBSscript.CheckRoom(roomType);
            PanelTableList.SetActive(false);
            PanelRoomList.SetActive(true);
        }
    }
    public void OnClickRoombig()
    {
        if (!panelShop.activeInHierarchy && !panelBeliDuit.activeInHierarchy && !panelSetting.activeInHierarchy)
        {
            // Same flow as OnClickRoomSmall, with roomType "big".
            Room.noRematch = false;
            Sound.instance.click.Play();
            Room.player = null;
            Room.number = null;
            Room.type = null;
            roomType = "big";
            FBSscript.CheckRoom(roomType);
            PanelTableList.SetActive(false);
            PanelRoomList.SetActive(true);
        }
    }

    public void OnClickCreateRoom()
    {
        Sound.instance.click.Play();
        // The count is parsed back from jumlahText, so the label must hold digits.
        int jumlahPlayer = int.Parse(jumlahText.text);
        FBSscript.OnClickCreate(roomType, jumlahPlayer);
        panelJumlahPemain.SetActive(false);
    }


    public void OnClickKembali()
    {
        if (!panelJumlahPemain.activeInHierarchy && !panelWaiting.activeInHierarchy && !panelSetting.activeInHierarchy)
        {
            Sound.instance.click.Play();
            PanelRoomList.SetActive(false);
            PanelTableList.SetActive(true);
        }
    }

    public void OnClickPlus()
    {
        Sound.instance.click.Play();
        // The 2 to 4 range is kept only by hiding buttons. Going from 3 to 4 shows min and hides
        // plus, so clicking cannot go past 4.
        jumlahText.text = (int.Parse(jumlahText.text) + 1).ToString();
        if (int.Parse(jumlahText.text) > 2)
        {
            min.gameObject.SetActive(true);
        }
        if (int.Parse(jumlahText.text) == 4)
        {
            plus.gameObject.SetActive(false);
        }
    }
    public void OnClickMin()
    {
        Sound.instance.click.Play();
        // Mirror of OnClickPlus: reaching 2 hides min, and any value below 4 shows plus again.
        jumlahText.text = (int.Parse(jumlahText.text) - 1).ToString();
        if (int.Parse(jumlahText.text) == 2)
        {
            min.gameObject.SetActive(false);
        }
        if (int.Parse(jumlahText.text) < 4)
        {

            plus.gameObject.SetActive(true);
        }

    }

    public void OnClickCloseShop()
    {
        Sound.instance.click.Play();
        panelShop.SetActive(false);
    }

    public void OnClickShop()
    {
        if (!panelBeliDuit.activeInHierarchy && !PanelRoomList.activeInHierarchy && !panelSetting.activeInHierarchy)
        {
            Sound.instance.click.Play();
            panelShop.SetActive(true);
        }
    }

    public void OnClickCloseSetting()
    {
        Sound.instance.click.Play();
        panelSetting.SetActive(false);
    }

    public void OnClickSetting()
    {
        if (!panelShop.activeInHierarchy && !panelBeliDuit.activeInHierarchy && !PanelRoomList.activeInHierarchy)
        {
            Sound.instance.click.Play();
            panelSetting.SetActive(true);
        }
    }

    public void OnClickSocial()
    {
        Sound.instance.click.Play();
        panelSocial.SetActive(true);
    }



    public void Mute()
    {

        // Toggles 0 to 1 and any other value to 0.
        int mute = PlayerPrefs.GetInt("mute");
        if (mute == 0)
        {
            PlayerPrefs.SetInt("mute", 1);
        }
        else
        {
            PlayerPrefs.SetInt("mute", 0);
        }

    }

    public void About()
    {
        Sound.instance.click.Play();
        Application.OpenURL("www.studio.example");
    }

    public void ButtonCloseSocial()
    {
        Sound.instance.click.Play();
        panelSocial.SetActive(false);
    }

    IEnumerator newNickname()
    {
        // The names BOT, BOT1, BOT2 and BOT3 are refused locally with the taken message, and no
        // request is sent.
        if (inputChangeNickname.text != "BOT" && inputChangeNickname.text != "BOT1" && inputChangeNickname.text != "BOT2" && inputChangeNickname.text != "BOT3")
        {
            string url = "https://studio.example/php/ChangeNickname.php";
            WWWForm form = new WWWForm();
            form.AddField("usernamePost", User.username);
            form.AddField("nicknamePost", inputChangeNickname.text);
            // Posts usernamePost and nicknamePost, waits for the reply and shows its text in the
            // first child of panelNickanameTaken. User.nickname changes only when the reply is
            // exactly "Change Nickname Success".
            WWW getData = new WWW(url, form);
            yield return getData;
            panelNickanameTaken.SetActive(true);
            panelNickanameTaken.transform.GetChild(0).GetComponent<Text>().text = getData.text;
            if (getData.text == "Change Nickname Success")
            {
                User.nickname = inputChangeNickname.text;
            }
        }
        else
        {
            panelNickanameTaken.SetActive(true);
            panelNickanameTaken.transform.GetChild(0).GetComponent<Text>().text = "Username Already Taken";
        }
    }

    public void ButtonPanelChangeNickname()
    {
        panelChangeNickname.SetActive(true);
    }

    public void ButtonCancelNickname()
    {
        panelChangeNickname.SetActive(false);
    }

    public void ButtonNewNickname()
    {
        StartCoroutine(newNickname());
    }

    public void ButtonCloseNicknameTaken()
    {
        // The outcome is read back from the message label. After a success, both the change panel
        // and its button are hidden, so no further change can be started from this screen;
        // otherwise only the message closes.
        if (panelNickanameTaken.transform.GetChild(0).GetComponent<Text>().text != "Change Nickname Success")
        {
            panelNickanameTaken.SetActive(false);
        }
        else
        {
            panelChangeNickname.SetActive(false);
            buttonChangeNickname.SetActive(false);
        }
       
    }

    public void ButtonPanelLogout()
    {
        panelLogout.SetActive(true);
    }

    public void ButtonLogout()
    {
        // Both the login and fb preferences are reset to 0 before the login scene loads.
        PlayerPrefs.SetInt("login", 0);
        PlayerPrefs.SetInt("fb", 0);
        SceneManager.LoadScene("login");
    }

    public void ButtonCancelLogout()
    {
        panelLogout.SetActive(false);
    }

    public void ButtonCancelQuit()
    {
        panelQuit.SetActive(false);
    }

    public void ButtonQUit()
    {
        Application.Quit();
    }
}
