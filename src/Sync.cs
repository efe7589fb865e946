/*
 * Mirrors one seat of a shared online card table from Firebase Realtime Database onto a scene
 * object, with flags choosing which parts it follows. Awake turns the object's tag and the local
 * seat in Room.player into a seat key. It then reads the room type node once and attaches change
 * listeners for that seat's placed card, its duit value, the cangkul list or the deck. Each
 * listener re-reads the whole Room.type node before updating sprites or text. OnDisable detaches
 * the same listeners along the same paths, so Room.type, Room.number and syncPlayer must stay
 * unchanged while the object is live. Player objects also build a 54-card grid through ObjPooling
 * and ChangePos, which share the dist and layerOrder fields.
 */
using System.Collections;
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Unity.Editor;
using UnityEngine.Networking;
using tangkas;
using Firebase.Extensions;

public class Sync : MonoBehaviour
{
    public Text name;
    public Text duit;
    /// <summary>
    /// Database key of the seat this object shows, such as player2; set once in Awake and reused to
    /// build every listener path, including the ones OnDisable detaches.
    /// </summary>
    public string syncPlayer;
    /// <summary>
    /// First child of this object, shown or hidden by SyncCangkul; only assigned when cangkul is
    /// set.
    /// </summary>
    GameObject hl;
    public SpriteRenderer spriteRender;
    /// <summary>
    /// Filled by ObjPooling, which indexes it by its loop counter, so it must be empty before that
    /// call.
    /// </summary>
    public List<Card> card = new List<Card>();
    /// <summary>
    /// Role flags read in Awake to decide which listeners to attach and in OnDisable to decide
    /// which to detach; several can be set on one object.
    /// </summary>
    public bool player;
    public bool place;
    public bool cangkul;
    public bool deck;

    DatabaseReference reference;
    /// <summary>
    /// Running offset from this object's position for the next card ObjPooling creates; ChangePos
    /// moves it after each card, and the start values distZ 8 and layerOrder 12 place the first
    /// card.
    /// </summary>
    float distX;
    float distY;
    float distZ = 8;
    int layerOrder = 12;

    void Awake()
    {
        // Keeps the player loop running when the window loses focus, so database callbacks still
        // update the table.
        Application.runInBackground = true;
        FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance, "https://game-project.example/");
        // Root reference used for attaching listeners; OnDisable rebuilds the same paths from it
        // to detach them.
        reference = FirebaseDatabase.DefaultInstance.RootReference;

        // Referensi data player untuk lokal

        if (gameObject.CompareTag("Player0"))
        {
            // Player0 always shows the local seat itself.
            syncPlayer = Room.player;
        }
        else if (gameObject.CompareTag("Player1"))
        {
            // Other tags count seats onward from the local one, wrapping after player3: with
            // Room.player player2, Player1 gives player3, Player2 gives player0 and Player3 gives
            // player1. Any Room.player value other than player0, player1 or player2 is treated
            // like player3.
            if (Room.player == "player0")
            {
                syncPlayer = "player1";
            }
            else if (Room.player == "player1")
            {
                syncPlayer = "player2";
            }
            else if (Room.player == "player2")
            {
                syncPlayer = "player3";
            }
            else
            {
                syncPlayer = "player0";
            }
        }
        else if (gameObject.CompareTag("Player2"))
        {
            if (Room.player == "player0")
            {
                syncPlayer = "player2";
            }
            else if (Room.player == "player1")
            {
                syncPlayer = "player3";
            }
            else if (Room.player == "player2")
            {
                syncPlayer = "player0";
            }
            else
            {
                syncPlayer = "player1";
            }
        }
        else if (gameObject.CompareTag("Player3"))
        {
            if (Room.player == "player0")
            {
                syncPlayer = "player3";
            }
            else if (Room.player == "player1")
            {
                syncPlayer = "player0";
            }
            else if (Room.player == "player2")
            {
                syncPlayer = "player1";
            }
            else
            {
                syncPlayer = "player2";
            }
        }

        // Without a room type nothing is read or attached and the object keeps its scene state.
        if (Room.type != null)
        {
            // Reads the whole type node once to check the seat before any listener is attached;
            // the continuation runs on the main thread so Unity objects can be touched.
            FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task =>
            {
                if (task.IsFaulted)
                {
                    print("EROR");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    // A missing seat node means nobody sits there, so the object is hidden
                    // instead.
                    if (snapshot.Child(Room.number).Child("players").Child(syncPlayer).Value != null)
                    {
                        // sync place
                        if (place)
                        {
                            // Both fields of the placed card trigger SyncPlace, so a change to
                            // both fires it twice; each call re-reads both values, so the sprite
                            // ends up matching the latest data.
                            reference.Child(Room.type).Child(Room.number).Child("players").Child(syncPlayer).Child("placeCard").Child("lambang").ValueChanged += SyncPlace;
                            reference.Child(Room.type).Child(Room.number).Child("players").Child(syncPlayer).Child("placeCard").Child("angka").ValueChanged += SyncPlace;
                            spriteRender = GetComponent<SpriteRenderer>();
                        }

                        // player info
                        if (player)
                        {
                            // Builds the card grid before the text is filled; this runs once per
                            // Awake, matching the empty card list precondition.
                            ObjPooling();

                            // Expects a nickname under the seat; a missing one leaves Value null
                            // and ToString throws.
                            name.text = snapshot.Child(Room.number).Child("players").Child(syncPlayer).Child("nickname").Value.ToString();

                            // The friend check is skipped for the local seat.
                            if (syncPlayer != Room.player)
                            {
                                string usernameFriend = snapshot.Child(Room.number).Child("players").Child(syncPlayer).Child("username").Value.ToString();
                                // Starts the enumerator from the AddFriend component on the name
                                // text's first child as a coroutine on this object.
                                StartCoroutine(name.transform.GetChild(0).gameObject.GetComponent<AddFriend>().CheckFriend(usernameFriend));
                            }

                            // ValueChanged fires once with the current value right after
                            // attaching, so the duit text is filled without waiting for a change.
                            reference.Child(Room.type).Child(Room.number).Child("players").Child(syncPlayer).Child("duit").ValueChanged += SyncDuit;
                        }
                    }
                    else
                    {
                        // Flags are cleared before deactivation so the OnDisable triggered by
                        // SetActive does not detach place and duit handlers that were never
                        // attached.
                        place = false;
                        player = false;

                        name.transform.parent.gameObject.SetActive(false);
                        this.gameObject.SetActive(false);

                        name.text = " ";
                        duit.text = " ";
                    }

                    // The cangkul and deck listeners are attached whether or not the seat exists.
                    if (cangkul)
                    {
                        // ChildAdded fires for each existing child at attach time and then for
                        // each new one; both events go to the same handler, which redraws from the
                        // last entry.
                        reference.Child(Room.type).Child(Room.number).Child("cangkul").ChildAdded += SyncCangkul;
                        reference.Child(Room.type).Child(Room.number).Child("cangkul").ChildRemoved += SyncCangkul;
                        spriteRender = GetComponent<SpriteRenderer>();
                        // hl is this object's first child and starts hidden.
                        hl = transform.GetChild(0).gameObject;
                        hl.gameObject.SetActive(false);
                    }

                    if (deck)
                    {
                        reference.Child(Room.type).Child(Room.number).Child("deck").ValueChanged += SyncDeck;
                    }
                }

            });
        }
    }

    /// <summary>
    /// Redraws this seat's placed card after either card field changes, only while more than one
    /// player remains; a deleted field is ignored, and a missing seat clears the sprite.
    /// </summary>
    void SyncPlace(object sender, ValueChangedEventArgs e)
    {
        if (Turn.instance.fbaseData.sisaPlayer > 1)
        {
            if (e.Snapshot.Value != null && Room.type != null)
            {
                FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    DataSnapshot snapshot = task.Result;
                    if (snapshot.Child(Room.number).Child("players").Child(syncPlayer).Value != null)
                    {
                        // Both values come from the fresh snapshot rather than the event, so the
                        // pair stays consistent even when only one field changed; each must parse
                        // as an int.
                        int angka = int.Parse(snapshot.Child(Room.number).Child("players").Child(syncPlayer).Child("placeCard").Child("angka").Value.ToString());
                        int lambang = int.Parse(snapshot.Child(Room.number).Child("players").Child(syncPlayer).Child("placeCard").Child("lambang").Value.ToString());

                        // Example: angka 5 with lambang 2 shows that card, while angka -1 empties
                        // the slot.
                        if (angka > -1)
                        {
                            Sound.instance.slide.Play();
                            spriteRender.sprite = tangkas.CardModel.instance.GetSprite(lambang, angka);
                        }
                        else
                        {
                            spriteRender.sprite = null;
                        }
                    }
                    else
                    {
                        spriteRender.sprite = null;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Shows the last card in the room's cangkul list and toggles hl, only while more than one
    /// player remains.
    /// </summary>
    void SyncCangkul(object sender, ChildChangedEventArgs e)
    {
        if (Turn.instance.fbaseData.sisaPlayer > 1)
        {
            if (Room.type != null)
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

                        // Entries are expected under keys 0 to count minus one, so the top entry
                        // is key count-1: with three children it reads key 2. An empty list gives
                        // -1 and clears the slot.
                        int takeData = int.Parse(snapshot.Child(Room.number).Child("cangkul").ChildrenCount.ToString()) - 1;
                        if (takeData < 0)
                        {
                            spriteRender.sprite = null;
                            hl.SetActive(false);
                            return;
                        }
                        int lambang = int.Parse(snapshot.Child(Room.number).Child("cangkul").Child(takeData.ToString()).Child("lambang").Value.ToString());
                        int angka = int.Parse(snapshot.Child(Room.number).Child("cangkul").Child(takeData.ToString()).Child("angka").Value.ToString());
                        // currentType is compared with the top card's lambang to decide whether hl
                        // is shown.
                        int currentType = int.Parse(snapshot.Child(Room.number).Child("currentType").Value.ToString());

                        if (lambang > -1)
                        {
                            Sound.instance.slide.Play();
                            // Every redraw that has a card also hides the shared CardModel
                            // highlight and disables its collider.
                            tangkas.CardModel.instance.highlight.SetActive(false);
                            tangkas.CardModel.instance.col.enabled = false;

                            spriteRender.sprite = tangkas.CardModel.instance.GetSprite(lambang, angka);

                            // Example: lambang 2 on currentType 1 shows hl; lambang 1 on
                            // currentType 1 hides it.
                            if (lambang == currentType)
                            {
                                hl.SetActive(false);
                            }
                            else
                            {
                                hl.SetActive(true);
                            }

                            // lambang 4 or 5 overrides that check: hl stays hidden while maxNumb
                            // is below 15, so lambang 4 on currentType 1 with maxNumb 10 shows no
                            // hl.
                            if (lambang == 4 || lambang == 5)
                            {
                                if (Turn.instance.fbaseData.maxNumb < 15)
                                {
                                    hl.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            spriteRender.sprite = null;
                            hl.SetActive(false);
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Hides this object once the deck field has been removed while the room itself still exists,
    /// only while more than one player remains.
    /// </summary>
    void SyncDeck(object sender, ValueChangedEventArgs e)
    {
        if (Turn.instance.fbaseData.sisaPlayer > 1)
        {
            if (Room.type != null)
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
                        if (snapshot.Child(Room.number).Value != null)
                        {
                            // The deck check uses the event's snapshot; the fetched one only
                            // confirms that the room node is still there.
                            if (e.Snapshot.Value == null)
                            {
                                this.gameObject.SetActive(false);
                            }
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Copies the seat's duit value into the text whenever it changes and the room node still
    /// exists; unlike the other handlers it runs however many players remain.
    /// </summary>
    void SyncDuit(object sender, ValueChangedEventArgs e)
    {
        if (e.Snapshot.Value != null && Room.type != null)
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

                    if (snapshot.Child(Room.number).Value != null)
                    {
                        // Only the Player0 object, which always shows the local seat, writes the
                        // value into User.duit.
                        if (gameObject.CompareTag("Player0"))
                        {
                            User.duit = e.Snapshot.Value.ToString();
                        }
                        // The text comes from the event's snapshot; the fetched snapshot only
                        // confirms that the room exists.
                        duit.text = e.Snapshot.Value.ToString();
                    }
                }
            });
        }
    }

    /// <summary>
    /// Creates 54 Card instances from the Resources prefab as children of this object. Each card is
    /// placed at the current offsets and sorting order, and then ChangePos updates them for the
    /// next card, so this order of steps fixes the layout.
    /// </summary>
    public void ObjPooling()
    {
        for (int i = 0; i < 54; i++)
        {
            Vector3 temp = new Vector3(transform.position.x + distX, transform.position.y + distY, transform.position.z + distZ);
            GameObject instCard = Instantiate(Resources.Load("Card"), temp, transform.rotation) as GameObject;
            card.Add(instCard.GetComponent<Card>());

            // Parent untuk si player
            card[i].transform.SetParent(transform);

            card[i].gameObject.GetComponent<SpriteRenderer>().sortingOrder = layerOrder;

            ChangePos(i);
        }
    }

    /// <summary>
    /// Advances the offsets after card getIndex. Indexes 9, 19, 29, 39 and 49 start a new row,
    /// giving five rows of ten and a last row of four. Trace for Player0: card 0 sits at x 0 with
    /// layer 12; ChangePos(0) gives x 0.5 and layer 14 for card 1; card 9 sits at x 4.5 with layer
    /// 30; ChangePos(9) resets to x 0, y 0.7 and layer 10 for card 10. Tags other than these four
    /// leave the offsets unchanged, stacking every card in one place.
    /// </summary>
    void ChangePos(int getIndex)
    {
        if (gameObject.CompareTag("Player0"))
        {
            if (getIndex == 9)
            {
                distX = 0f;
                distY = 0.7f;
                layerOrder = 10;
                distZ = 7f;
            }
            else if (getIndex == 19)
            {
                distX = 0f;
                distY = 1.4f;
                layerOrder = 8;
                distZ = 6f;
            }
            else if (getIndex == 29)
            {
                distX = 0f;
                distY = 2.1f;
                layerOrder = 6;
                distZ = 5f;
            }
            else if (getIndex == 39)
            {
                distX = 0f;
                distY = 2.8f;
                layerOrder = 4;
                distZ = 4f;
            }
            else if (getIndex == 49)
            {
                distX = 0f;
                distY = 3.5f;
                layerOrder = 2;
                distZ = 3f;
            }
            else
            {
                // Within a row: layer up 2, x up 0.5 and distZ up 5, so later cards in a row draw
                // over earlier ones.
                layerOrder += 2;
                distX = distX + 0.5f;
                distZ = distZ + 5f;
            }
        }
        else if (gameObject.CompareTag("Player1"))
        {

            // Player1 rows step 0.7 along negative x, and cards step 0.5 along positive y.
            if (getIndex == 9)
            {
                distX = -0.7f;
                distY = 0f;
                layerOrder = 10;
                distZ = 7f;
            }
            else if (getIndex == 19)
            {
                distX = -1.4f;
                distY = 0f;
                layerOrder = 8;
                distZ = 6f;
            }
            else if (getIndex == 29)
            {
                distX = -2.1f;
                distY = 0f;
                layerOrder = 6;
                distZ = 4f;
            }
            else if (getIndex == 39)
            {
                distX = -2.8f;
                distY = 0f;
                layerOrder = 4;
                distZ = 3f;
            }
            else if (getIndex == 49)
            {
                distX = -3.5f;
                distY = 0f;
                layerOrder = 2;
                distZ = 2f;
            }
            else
            {
                layerOrder += 2;
                distY = distY + 0.5f;
                distZ = distZ + 5f;
            }
        }
        else if (gameObject.CompareTag("Player2"))
        {
            // Player2 mirrors Player0: rows step down along y, and cards step left along x.
            if (getIndex == 9)
            {
                distX = 0f;
                distY = -0.7f;
                layerOrder = 10;
                distZ = 7f;
            }
            else if (getIndex == 19)
            {
                distX = 0f;
                distY = -1.4f;
                layerOrder = 8;
                distZ = 6f;
            }
            else if (getIndex == 29)
            {
                distX = 0f;
                distY = -2.1f;
                layerOrder = 6;
                distZ = 5f;
            }
            else if (getIndex == 39)
            {
                distX = 0f;
                distY = -2.8f;
                layerOrder = 4;
                distZ = 4f;
            }
            else if (getIndex == 49)
            {
                distX = 0f;
                distY = -3.5f;
                layerOrder = 2;
                distZ = 3f;
            }
            else
            {
                layerOrder += 2;
                distX = distX - 0.5f;
                distZ = distZ + 5f;
            }
        }
        else if (gameObject.CompareTag("Player3"))
        {

            // Player3 rows step along positive x, and cards step 0.5 along negative y.
            if (getIndex == 9)
            {
                distX = 0.7f;
                distY = 0f;
                layerOrder = 10;
                distZ = 7f;
            }
            else if (getIndex == 19)
            {
                distX = 1.4f;
                distY = 0f;
                layerOrder = 8;
                distZ = 6f;
            }
            else if (getIndex == 29)
            {
                distX = 2.1f;
                distY = 0f;
                layerOrder = 6;
                distZ = 5f;
            }
            else if (getIndex == 39)
            {
                distX = 2.8f;
                distY = 0f;
                layerOrder = 4;
                distZ = 4f;
            }
            else if (getIndex == 49)
            {
                distX = 3.5f;
                distY = 0f;
                layerOrder = 2;
                distZ = 3f;
            }
            else
            {
                layerOrder += 2;
                distY = distY - 0.5f;
                distZ = distZ + 5f;
            }
        }
    }

    /// <summary>
    /// Detaches each listener that its flag says was attached, rebuilding the same path from
    /// Room.type, Room.number and syncPlayer.
    /// </summary>
    void OnDisable()
    {
        if (place)
        {
            reference.Child(Room.type).Child(Room.number).Child("players").Child(syncPlayer).Child("placeCard").Child("lambang").ValueChanged -= SyncPlace;
            reference.Child(Room.type).Child(Room.number).Child("players").Child(syncPlayer).Child("placeCard").Child("angka").ValueChanged -= SyncPlace;
        }

        if (deck)
        {
            reference.Child(Room.type).Child(Room.number).Child("deck").ValueChanged -= SyncDeck;
        }

        if (cangkul)
        {
            reference.Child(Room.type).Child(Room.number).Child("cangkul").ChildAdded -= SyncCangkul;
            reference.Child(Room.type).Child(Room.number).Child("cangkul").ChildRemoved -= SyncCangkul;
        }

        if (player)
        {
            reference.Child(Room.type).Child(Room.number).Child("players").Child(syncPlayer).Child("duit").ValueChanged -= SyncDuit;
        }
    }

    /// <summary>
    /// Posts the local and given usernames to the friend-check script; it hides the name text's
    /// first child when the reply is exactly true and shows it for any other reply.
    /// </summary>
    IEnumerator CheckFriend(string usernameFriend)
    {
        string url = "http://game-server.example/php/CheckFriend.php";

        WWWForm form = new WWWForm();
        form.AddField("usernamePost", User.username);
        form.AddField("usernameFriendPost", usernameFriend);

        WWW getData = new WWW(url, form);
        // Yielding the request suspends the coroutine until the response arrives.
        yield return getData;

        if (getData.text == "true")
        {
            name.transform.GetChild(0).gameObject.SetActive(false);
        }
        else
        {
            name.transform.GetChild(0).gameObject.SetActive(true);
        }
    }
}
