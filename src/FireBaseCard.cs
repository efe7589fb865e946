/*
 * Handles one player's card moves during a round, against the room node Room.type/Room.number in
 * the Realtime Database. It covers playing a card from the hand, drawing from the deck into the
 * cangkul list, moving drawn cards into the hand, and marking which hand slots are playable. Each
 * operation reads the whole Room.type node once and then writes single fields. Counters are kept
 * in the shared FireBaseData component (handCount, deckIndex), with cangkulNumb kept here. Each
 * FbaseDraw appends one card to cangkul; once a card can be played or deckIndex reaches 54, it
 * stops AutoMove, and one second later FbaseCangkul moves the cards into the hand and passes the
 * result to FireBaseData.FbaseBuang. CardAble writes the onCangkul flag that Deck watches.
 */
using Firebase.Database;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Unity.Editor;
using tangkas;
using Firebase.Extensions;

public class FireBaseCard : MonoBehaviour
{
    public GameObject player;
    AutoMove auto;
    DatabaseReference reference;
    /// <summary>
    /// Number of cards drawn this turn, and also the highest cangkul index in use. FbaseDraw
    /// increments it before writing, so entries start at 1; FbaseCangkul resets it to 0.
    /// </summary>
    public int cangkulNumb;
    [HideInInspector]
    FireBaseData fbaseData;
    [HideInInspector]
    UiPanel uiPanel;

    /// <summary>
    /// Room.type and Room.number must already be set when this component wakes, because the
    /// onCangkul listener is attached to that room path here and detached in OnDisable.
    /// </summary>
    void Awake()
    {
        auto = GetComponent<AutoMove>();
        uiPanel = GetComponent<UiPanel>();
        // Set this before calling into the realtime database.
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://card-game-db.example/");

        // Get the root reference location of the database.
        reference = FirebaseDatabase.DefaultInstance.RootReference;
        fbaseData = GetComponent<FireBaseData>();
        reference.Child(Room.type).Child(Room.number).Child("onCangkul").ValueChanged += Deck;
    }

    /// <summary>
    /// Reacts to onCangkul only while more than one player is left. On true, CardModel.instance's
    /// highlight and collider are turned on only if this client is the current player, currentType
    /// is below 4 and its win field is the text null. On any other non-null value they are turned
    /// off. A true value on another player's turn changes nothing.
    /// </summary>
    void Deck(object sender, ValueChangedEventArgs e)
    {
        if (fbaseData.sisaPlayer > 1)
        {
            if (e.Snapshot.Value != null)
            {
                FirebaseDatabase.DefaultInstance
                    .GetReference(Room.type)
                    .GetValueAsync().ContinueWithOnMainThread(task =>
                    {
                        if (task.IsFaulted)
                        {
                            Debug.Log("EROR");
                        }
                        else if (task.IsCompleted)
                        {
                            DataSnapshot snapshot = task.Result;
                            if (e.Snapshot.Value != null)
                            {
                                if (e.Snapshot.Value.ToString() == "true")
                                {
                                    string currPlayerTemp = snapshot.Child(Room.number).Child("currentPlayer").Value.ToString();
                                    int currTypeTemp = int.Parse(snapshot.Child(Room.number).Child("currentType").Value.ToString());
                                    string winStatus = snapshot.Child(Room.number).Child("players").Child(Room.player).Child("win").Value.ToString();
                                    if (currPlayerTemp == Room.player && currTypeTemp < 4 && winStatus == "null")
                                    {
                                        CardModel.instance.highlight.SetActive(true);
                                        CardModel.instance.col.enabled = true;
                                    }
                                }
                                else
                                {
                                    CardModel.instance.highlight.SetActive(false);
                                    CardModel.instance.col.enabled = false;
                                }
                            }

                        }
                    });
            }
        }
    }

    /// <summary>
    /// Plays the card at index from player's hand. It reads the card, shifts the later cards down
    /// one slot and blanks the last slot with -1. It then declares a win when the hand is empty or
    /// disables the hand, and finally passes the card to FbaseBuang. All reads use the snapshot
    /// taken before these writes.
    /// </summary>
    public void FbaseRemoveHand(int index, string player)
    {
        FirebaseDatabase.DefaultInstance
       .GetReference(Room.type)
       .GetValueAsync().ContinueWithOnMainThread(task =>
       {
           if (task.IsFaulted)
           {
               Debug.Log("EROR");
           }
           else if (task.IsCompleted)
           {
               //ambil card yang berada di urutan terakhir dalam tangan pemain
               DataSnapshot snapshot = task.Result;
               int lambangTemp = 0;
               int angkaTemp = 0;


               //menyimpan nilai dari kartu yang sedang dicangkul
               int currTypeTemp = int.Parse(snapshot.Child(Room.number).
                 Child("players").Child(player).Child("hand").Child(index.ToString()).Child("lambang").Value.ToString());
               int currNumbTemp = int.Parse(snapshot.Child(Room.number).
                 Child("players").Child(player).Child("hand").Child(index.ToString()).Child("angka").Value.ToString());

               //menggeser kartu yang masih tersisa ke kolom tepat sebelumnya
               for (int i = index; i < fbaseData.handCount - 1; i++)
               {
                   // Example: handCount 4 and index 1 copy slot 2 to slot 1 and slot 3 to slot 2;
                   // handCount becomes 3 and slot 3 gets -1. Shifted values are written as
                   // numbers, the blanked ones as the string -1.
                   int j = i + 1;
                   lambangTemp = int.Parse(snapshot.Child(Room.number).Child("players").
                      Child(player).Child("hand").Child(j.ToString()).Child("lambang").Value.ToString());
                   angkaTemp = int.Parse(snapshot.Child(Room.number).Child("players").
                       Child(player).Child("hand").Child(j.ToString()).Child("angka").Value.ToString());

                   reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("hand")
                       .Child(i.ToString()).Child("lambang").SetValueAsync(lambangTemp);
                   reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("hand")
                       .Child(i.ToString()).Child("angka").SetValueAsync(angkaTemp);
               }
               fbaseData.handCount--;
               //kolom terakhir digurangi (dikosongkan) 1
               reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("hand")
                       .Child(fbaseData.handCount.ToString()).Child("lambang").SetValueAsync("-1");
               reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("hand")
                       .Child(fbaseData.handCount.ToString()).Child("angka").SetValueAsync("-1");
               //mengecek apakah ada pemain yang menang 
               if (fbaseData.handCount == 0)
               {
                   // WinOrLose receives the snapshot from before these writes, so it sees the hand
                   // as it was before this card left.
                   fbaseData.WinOrLose(player, "true", snapshot);
               }
               else
               {
                   // A non-empty hand has every able flag turned off after playing, so no second
                   // card can be picked this turn.
                   Disable(player);
               }

               //meletakkan kartu yang dibuang 
               fbaseData.FbaseBuang(currTypeTemp, currNumbTemp, player);
           }
       });
    }

    /// <summary>
    /// Draws the card at deckIndex: the deck entry is removed, deckIndex advances, and the card is
    /// appended to cangkul at the next index. Drawing stops, and FbaseCangkul follows after one
    /// second, when the lambang equals currType, when it is 4 or 5 while maxNumb is below 15, or
    /// when deckIndex reaches 54. Otherwise nothing more happens here.
    /// </summary>
    public void FbaseDraw()
    {
        FirebaseDatabase.DefaultInstance
         .GetReference(Room.type)
         .GetValueAsync().ContinueWithOnMainThread(task =>
         {
             if (task.IsFaulted)
             {
                 Debug.Log("EROR");
             }
             else if (task.IsCompleted)
             {
                 //firebase mengirim kartu kepada pemain 
                 DataSnapshot snapshot = task.Result;

                 //mengambil card dari deck firebase
                 int lambangTemp = 0;
                 int angkaTemp = 0;

                 //mengambil kartu teratas dari deck 
                 lambangTemp = int.Parse(snapshot.Child(Room.number).Child("deck").
                   Child((fbaseData.deckIndex).ToString()).Child("lambang").Value.ToString());
                 angkaTemp = int.Parse(snapshot.Child(Room.number).Child("deck").
                     Child(fbaseData.deckIndex.ToString()).Child("angka").Value.ToString());

                 //lalu dikosongkan
                 reference.Child(Room.type).Child(Room.number).Child("deck")
                     .Child(fbaseData.deckIndex.ToString()).RemoveValueAsync();
                 //indeks deck ditambah satu untuk mempresentasikan value dari kolom deck selanjutnya
                 fbaseData.deckIndex++;

                 //indeks kolom cangkul ditamboah satu
                 cangkulNumb++;
                 // cangkulNumb is incremented first, so the first card of a turn lands at cangkul
                 // index 1, which is where FbaseCangkul starts reading.
                 reference.Child(Room.type).Child(Room.number).Child("cangkul")
                     .Child(cangkulNumb.ToString()).Child("lambang").SetValueAsync(lambangTemp);
                 reference.Child(Room.type).Child(Room.number).Child("cangkul")
                     .Child(cangkulNumb.ToString()).Child("angka").SetValueAsync(angkaTemp);


                 if (lambangTemp == fbaseData.currType)
                 {
                     auto.onCangkul = false;
                     auto.StopCangkul();
                     StartCoroutine(WaitCangkul());
                 }
                 //menungu 1 detik sebelum eksekusi fungsi
                 else
                 {
                     // Lambang 4 and 5 follow the same maxNumb-below-15 rule that CardAble uses to
                     // mark them playable; the return skips the deckIndex check below.
                     if (lambangTemp == 4 || lambangTemp == 5)
                     {
                         if (fbaseData.maxNumb < 15)
                         {
                             auto.onCangkul = false;
                             auto.StopCangkul();
                             StartCoroutine(WaitCangkul());
                             return;
                         }
                     }

                     // Reached only when the drawn card is not playable. gaDapet makes
                     // FbaseCangkul keep every drawn card and also collect the placed cards, and
                     // endTurn is raised on Turn.
                     if (fbaseData.deckIndex == 54)
                     {
                         auto.onCangkul = false;
                         auto.StopCangkul();
                         Turn.instance.gaDapet = true;
                         Turn.instance.endTurn = true;
                         StartCoroutine(WaitCangkul());
                     }
                 }
             }
         });
    }

    /// <summary>
    /// FbaseCangkul runs one second after the draw that ended drawing, with fbaseData.currPlayer as
    /// it is when the second has passed, and reads a fresh snapshot.
    /// </summary>
    IEnumerator WaitCangkul()
    {
        yield return new WaitForSeconds(1);
        FbaseCangkul(fbaseData.currPlayer);
    }

    /// <summary>
    /// Moves this turn's drawn cards from cangkul into player's hand, starting at handCount, and
    /// deletes them from cangkul. When gaDapet is false, the last drawn card stays out of the hand
    /// and becomes the card passed to FbaseBuang. When it is true, every drawn card goes to the
    /// hand, all placed cards are collected as well, and FbaseBuang gets -1.
    /// </summary>
    public void FbaseCangkul(string player)
    {
        FirebaseDatabase.DefaultInstance
         .GetReference(Room.type)
         .GetValueAsync().ContinueWithOnMainThread(task =>
         {
             if (task.IsFaulted)
             {
                 Debug.Log("EROR");
             }
             else if (task.IsCompleted)
             {

                 // With no drawn cards, type and numb stay at -1 and FbaseBuang is called with
                 // that empty marker.
                 int type = -1, numb = -1;
                 int handIndex = 0;
                 DataSnapshot snapshot = task.Result;
                 int j = 1;

                 if (cangkulNumb > 0)
                 {
                     type = int.Parse(snapshot.Child(Room.number).Child("cangkul")
                      .Child(cangkulNumb.ToString()).Child("lambang").Value.ToString());
                     numb = int.Parse(snapshot.Child(Room.number).Child("cangkul")
                     .Child(cangkulNumb.ToString()).Child("angka").Value.ToString());
                     handIndex = fbaseData.handCount;
                     for (int i = (handIndex); i < (handIndex + cangkulNumb); i++)
                     {
                         int lambangTemp = int.Parse(snapshot.Child(Room.number).Child("cangkul")
                            .Child(j.ToString()).Child("lambang").Value.ToString());
                         int angkaTemp = int.Parse(snapshot.Child(Room.number).Child("cangkul")
                            .Child(j.ToString()).Child("angka").Value.ToString());


                         if (Turn.instance.gaDapet == false)
                         {
                             // Example: handCount 5, cangkulNumb 3, gaDapet false. Cangkul 1 and 2
                             // go to hand slots 5 and 6, cangkul 3 is the played card, and
                             // handCount ends at 7. All three cangkul entries are removed.
                             if (i < (handIndex + cangkulNumb) - 1)
                             {
                                 reference.Child(Room.type).Child(Room.number).Child("players").
                                       Child(player).Child("hand").Child(i + "").Child("lambang").SetValueAsync(lambangTemp);
                                 reference.Child(Room.type).Child(Room.number).Child("players").
                                         Child(player).Child("hand").Child(i + "").Child("angka").SetValueAsync(angkaTemp);
                                 fbaseData.handCount = fbaseData.handCount + 1;
                             }
                         }
                         else
                         {
                             reference.Child(Room.type).Child(Room.number).Child("players").
                                     Child(player).Child("hand").Child(i + "").Child("lambang").SetValueAsync(lambangTemp);
                             reference.Child(Room.type).Child(Room.number).Child("players").
                                     Child(player).Child("hand").Child(i + "").Child("angka").SetValueAsync(angkaTemp);
                             fbaseData.handCount = fbaseData.handCount + 1;
                         }
                         // The last entry is removed too, even when it was not added to the hand,
                         // so cangkul is empty for the next turn.
                         reference.Child(Room.type).Child(Room.number).Child("cangkul")
                             .Child(j.ToString()).Child("lambang").RemoveValueAsync();
                         reference.Child(Room.type).Child(Room.number).Child("cangkul")
                                .Child(j.ToString()).Child("angka").RemoveValueAsync();
                         j++;
                     }
                 }
               
                // Collected placed cards are appended after the drawn ones, so handIndex restarts
                // from the updated handCount.
                handIndex = fbaseData.handCount;
                // gaDapet is cleared here, so it only affects the turn in which FbaseDraw set it.
                if (Turn.instance.gaDapet)
                {
                    numb = -1;
                    type = -1;
                    Turn.instance.gaDapet = false;
                    //mengecek apakah ada pemain lain yang membuang
                    // A placeCard lambang above -1 marks a placed card. Each one found is cleared
                    // and appended to this player's hand at handIndex.
                    for (int i = 0; i < fbaseData.jumlahPlayer; i++)
                    {
                        int placeCardType = int.Parse(snapshot.Child(Room.number).
                          Child("players").Child("player"+i).Child("placeCard").Child("lambang").Value.ToString());
                        //ada kartu yang dibuang
                        if (placeCardType > -1)
                        {
                            //ambil kartu yang dibuang 
                            int lambang = int.Parse(snapshot.Child(Room.number).
                          Child("players").Child("player"+i).Child("placeCard").Child("lambang").Value.ToString());
                            int angka = int.Parse(snapshot.Child(Room.number).
                          Child("players").Child("player"+i).Child("placeCard").Child("angka").Value.ToString());
                            //hapus kartu yang dibuang 
                            reference.Child(Room.type).Child(Room.number).Child("players")
                                .Child("player"+i).Child("placeCard").Child("lambang").SetValueAsync(-1);
                            reference.Child(Room.type).Child(Room.number).Child("players")
                                .Child("player"+i).Child("placeCard").Child("angka").SetValueAsync(-1);
                            //masukkan kartu yang dibuang masuk kedalam tangan pemain
                            reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("hand").
                                  Child(handIndex.ToString()).Child("lambang").SetValueAsync(lambang);
                            reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("hand").
                                   Child(handIndex.ToString()).Child("angka").SetValueAsync(angka);
                            //tambah kolom onhandcard
                            handIndex++;
                            fbaseData.handCount = fbaseData.handCount + 1;
                        }
                     }
                }

                // Resetting cangkulNumb makes the next FbaseDraw write from cangkul index 1 again.
                // The played card is sent for fbaseData.currPlayer, while the hand writes above
                // use the player argument.
                cangkulNumb = 0;
                fbaseData.FbaseBuang(type, numb, fbaseData.currPlayer);
            }
         });
    }

    /// <summary>
    /// Turns off able on every one of the 54 hand slots, empty ones included, so none can be played
    /// until CardAble sets able again.
    /// </summary>
    public void Disable(string player)
    {
        //matiin semua able card
        for (int i = 0; i < 54; i++)
        {
            reference.Child(Room.type).Child(Room.number).Child("players")
                                  .Child(player).Child("hand").Child(i.ToString()).Child("able").SetValueAsync("false");
        }
    }


    /// <summary>
    /// Works on scene objects rather than the database. Child 0 of the player object is skipped,
    /// and every later child must carry a Card component.
    /// </summary>
    public void LockCard()
    {
        //mematikan able terhadap card dalam player
        int cardCount = player.transform.childCount;
        for (int i = 1; i < cardCount; i++)
        {
            player.transform.GetChild(i).GetComponent<Card>().able = false;
        }
    }

    /// <summary>
    /// Marks which of player's 54 hand slots may be played against type and maxNumb, then writes
    /// onCangkul: true when no slot was enabled, false otherwise. Deck enables drawing only on
    /// true. Every slot 0 to 53 needs a lambang value, since a missing one leaves Value null for
    /// int.Parse.
    /// </summary>
    public void CardAble(DataSnapshot snapshot, string player, int type, int maxNumb)
    {

        string onCangkul = "true";

        for (int i = 0; i < 54; i++)
        {
          
            //melakukan perulangan kepada kartu yang ada dalam tangan, kalau tipenya sama , dibagikan kepada snapshot
            int typeHand = int.Parse(snapshot.Child(Room.number).Child("players").
                Child(player).Child("hand").Child(i.ToString()).Child("lambang").Value.ToString());
            // Type 6 accepts any non-empty card. An empty slot (lambang -1) falls through to the
            // checks below and ends up disabled.
            if (typeHand == type || type == 6)
            {
                if (typeHand > -1)
                {
                    reference.Child(Room.type).Child(Room.number).Child("players")
                                .Child(player).Child("hand").Child(i.ToString()).Child("able").SetValueAsync("true");
                    onCangkul = "false";
                    continue;
                }
            }
            // Lambang 4 and 5 stay playable whatever the type while maxNumb is below 15. Example:
            // type 2, maxNumb 10 and hand lambangs 2, 4, 0 enable slots 0 and 1, disable slot 2
            // and the empty rest, and set onCangkul to false.
            if (typeHand == 4 || typeHand == 5)
            {
                if (maxNumb < 15)
                {
                    reference.Child(Room.type).Child(Room.number).Child("players")
                              .Child(player).Child("hand").Child(i.ToString()).Child("able").SetValueAsync("true");
                    onCangkul = "false";
                    continue;
                }
            }
            //menonaktifkan interaksi antara kartu dan pemain
            reference.Child(Room.type).Child(Room.number).Child("players")
                          .Child(player).Child("hand").Child(i.ToString()).Child("able").SetValueAsync("false");

        }
        reference.Child(Room.type).Child(Room.number).Child("onCangkul").SetValueAsync(onCangkul);
    }

    /// <summary>
    /// Detaches the handler through the same Room path used in Awake, so the Room fields must still
    /// name that room when this component is disabled.
    /// </summary>
    private void OnDisable()
    {
        reference.Child(Room.type).Child(Room.number).Child("onCangkul").ValueChanged -= Deck;
    }
}
