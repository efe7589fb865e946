/*
 * Drives a panel that trades gems for in-game money at 500 money per gem. The plus and minus
 * buttons edit the two Text fields. Update re-reads the money text and enables Buy only while
 * User.gems covers the gem cost. ButtonBuy hands the username, money and gems to the
 * UpdateDuitWin.Beli coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeliDuit : MonoBehaviour
{
    UiMgrLobby mgrLobby;

    public Text duitText;
    public Text gemText;

    public Text confirmDuit;
    public Text confirmGem;

    public Button buttonMin;
    public Button buttonPlus;
    public Button buttonBuy;
    public GameObject panelBeliDuit;
    public GameObject panelConfirm;

    UpdateDuitWin update;
    int jumlahDuit;

    void Awake()
    {
        mgrLobby = GetComponent<UiMgrLobby>();
        update = GetComponent<UpdateDuitWin>();
    }

    void Update()
    {
        // jumlahDuit is refreshed from the text every frame, so DuitPlus and DuitMin build on the
        // value read in the last frame.
        jumlahDuit = int.Parse(duitText.text);

        // Example: User.gems "3" and gemText "5" disable Buy; "5" and "5" enable it.
        if (int.Parse(User.gems) < int.Parse(gemText.text))
        {
            buttonBuy.interactable = false;
        }
        else
        {
            buttonBuy.interactable = true;
        }
    }

    public void DuitPlus()
    {
        if (panelConfirm.activeInHierarchy == false)
        {
            Sound.instance.click.Play();
            duitText.text = (jumlahDuit + 500) + "";
            gemText.text = (int.Parse(gemText.text) + 1) + "";
            buttonMin.interactable = true;
        }
    }

    public void DuitMin()
    {
        if (panelConfirm.activeInHierarchy == false)
        {
            Sound.instance.click.Play();
            duitText.text = (jumlahDuit - 500) + "";
            gemText.text = (int.Parse(gemText.text) - 1) + "";

            // Stops at one gem so the amount cannot drop to zero; DuitPlus enables the button
            // again.
            if (gemText.text == 1 + "")
            {
                buttonMin.interactable = false;
            }
        }
    }

    public void ConfirmPanel()
    {
        if (panelConfirm.activeInHierarchy == false)
        {
            Sound.instance.click.Play();
            confirmDuit.text = duitText.text;
            confirmGem.text = gemText.text + "?";
            panelConfirm.SetActive(true);
        }
    }

    public void ButtonPanelBeliDuit()
    {
        // Opens only while the shop, room list and settings panels are all closed, so it never
        // opens on top of them.
        if (mgrLobby.panelShop.activeInHierarchy == false && mgrLobby.PanelRoomList.activeInHierarchy == false && mgrLobby.panelSetting.activeInHierarchy == false)
        {
            Sound.instance.click.Play();
            panelBeliDuit.SetActive(true);
        }
    }

    public void ButtonClosePanelBeliDuit()
    {
        if (panelConfirm.activeInHierarchy == false)
        {
            Sound.instance.click.Play();
            panelBeliDuit.SetActive(false);
        }
    }

    public void CloseConfirm()
    {
        Sound.instance.click.Play();
        panelConfirm.SetActive(false);

    }

    public void ButtonBuy()
    {
        Sound.instance.click.Play();
        panelConfirm.SetActive(false);

        StartCoroutine(update.Beli(User.username, jumlahDuit.ToString(), gemText.text));
    }
}
