/*
 * Advances turns and rounds for a room stored in the Firebase Realtime Database, and exposes its
 * sibling components to other scripts through the static instance. NextMove and NextTurn read the
 * room, then write the new state between a "next" write of "false" and one of "true". That change
 * to "true" makes Call on each subscribed client reload through fbaseData.GetData. NextMove passes
 * play to the following seat whose win holds "null", while NextTurn clears every placed card and
 * gives the lead to maxPlayer. EndGame reacts to the room's endGame flag, and QuitFromGame blanks
 * a leaving player's hand.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
using Firebase;
using Firebase.Unity.Editor;
using Firebase.Extensions;

public class Turn : MonoBehaviour
{
    UiPanel uiPanel;
    [HideInInspector]
    public Timer timer;
    [HideInInspector]
    public AutoMove auto;
    public bool endTurn;
    /// <summary>
    /// Set to the latest Turn to run Awake; Timer reaches fbaseData, fbaseCard and endGame through
    /// it.
    /// </summary>
    public static Turn instance;
    public bool gaDapet;
    [HideInInspector]
    public FireBaseCard fbaseCard;
    [HideInInspector]
    public FireBaseData fbaseData;
    /// <summary>
    /// Set by EndGame and never cleared here; Timer.ChangeCounting checks it before handing
    /// counting on.
    /// </summary>
    public bool endGame;
    private DatabaseReference reference;
    [HideInInspector]
    public Rematch rematch;

    private void Awake()
    {
        instance = this;
        uiPanel = GetComponent<UiPanel>();
        rematch = GetComponent<Rematch>();
        auto = GetComponent<AutoMove>();
        fbaseCard = GetComponent<FireBaseCard>();
        fbaseData = GetComponent<FireBaseData>();
        FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://card-game.example/");
        reference = FirebaseDatabase.DefaultInstance.RootReference;
        // Both handlers are removed in OnDisable through the same paths, so Room.type and
        // Room.number must stay unchanged while this component is enabled.
        reference.Child(Room.type).Child(Room.number).Child("next").ValueChanged += Call;
        reference.Child(Room.type).Child(Room.number).Child("endGame").ValueChanged += EndGame;
        timer = GetComponent<Timer>();
    }

    /// <summary>
    /// Reacts only to next becoming "true" while sisaPlayer is above 1, and then calls
    /// fbaseData.GetData once a read of the room type completes.
    /// </summary>
    void Call(object sender, ValueChangedEventArgs e)
    {
        if (fbaseData.sisaPlayer>1)
        {
            if (e.Snapshot.Value != null)
            {
                if (e.Snapshot.Value.ToString() == "true")
                {
                    FirebaseDatabase.DefaultInstance
          .GetReference(Room.type)
          .GetValueAsync().ContinueWithOnMainThread(task =>
          {
              if (task.IsFaulted)
              {
                  // Handle the error...
                  print("EROR");
              }
              else if (task.IsCompleted)
              {
                  DataSnapshot snapshot = task.Result;
                  fbaseData.GetData();
              }
          });
                }
            }
        }
       
    }

    public void NextMove(int maxNumb, int type, string maxPlayer, string player)
    {
        FirebaseDatabase.DefaultInstance
          .GetReference(Room.type)
          .GetValueAsync().ContinueWithOnMainThread(task =>
          {
              if (task.IsFaulted)
              {
                  // Handle the error...
                  print("EROR");
              }
              else if (task.IsCompleted)
              {
                  DataSnapshot snapshot = task.Result;
                  if (snapshot.Child(Room.number).Value != null)
                  {
                      gaDapet = false;
                      fbaseCard.cangkulNumb = 0;
                      // next goes to "false" here and back to "true" only after the new state is
                      // written, so each move produces a fresh change to "true" for Call; writing
                      // "true" over "true" would not be a change.
                      reference.Child(Room.type).Child(Room.number).Child("next").SetValueAsync("false");
                      reference.Child(Room.type).Child(Room.number).Child("maxNumb").SetValueAsync(maxNumb);
                      // While currType is 6, the type argument is stored as the room's
                      // currentType. Otherwise the argument is replaced by currType, and that is
                      // the value CardAble receives.
                      if (fbaseData.currType == 6)
                      {
                          reference.Child(Room.type).Child(Room.number).Child("currentType").SetValueAsync(type);
                      }
                      else
                      {
                          type = fbaseData.currType;
                      }
                      reference.Child(Room.type).Child(Room.number).Child("maxPlayer").SetValueAsync(maxPlayer);
                      reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("time").SetValueAsync(0);


                      // Loop Current Player
                      Dictionary<string, object> users = snapshot.Child(Room.number).Child("players").Value as Dictionary<string, object>;
                      bool getPlayer = false;
                      string curPlayer = null;
                      // lastSeat is the seat just before this client's, wrapping from 0 to
                      // jumlahPlayer − 1. The loop steps forward with wraparound and stops at the
                      // first seat whose win is "null", or at lastSeat whatever it holds. With two
                      // or more seats, this client's own seat is never chosen. Example: four seats
                      // and playerIndex 1 give lastSeat 0; the loop tries 2, then 3, then 0, and
                      // if seats 2 and 3 have won, seat 0 is chosen.
                      int seat = fbaseData.playerIndex;
                      int lastSeat = seat - 1;
                      if (seat == 0)
                      {
                          lastSeat = fbaseData.jumlahPlayer - 1;
                      }
                      while (!getPlayer)
                      {
                          seat++;
                          if (seat == fbaseData.jumlahPlayer)
                          {
                              seat = 0;
                          }
                          // Every visited seat must have a win node, since its value is turned
                          // into a string without a null check.
                          if (snapshot.Child(Room.number).Child("players").Child("player" + seat).Child("win").Value.ToString() == "null")
                          {
                              curPlayer = "player" + seat;
                              getPlayer = true;
                          }
                          if (seat == lastSeat)
                          {
                              curPlayer = "player" + seat;
                              getPlayer = true;
                          }
                      }
                      // End
                      reference.Child(Room.type).Child(Room.number).Child("onCangkul").SetValueAsync("false");
                      reference.Child(Room.type).Child(Room.number).Child("currentPlayer").SetValueAsync(curPlayer);
                      // CardAble gets the snapshot read before this method's writes, along with
                      // the chosen player, type and maxNumb.
                      fbaseCard.CardAble(snapshot, curPlayer, type, maxNumb);
                      reference.Child(Room.type).Child(Room.number).Child("next").SetValueAsync("true");
                  }
              }
          });
    }

    /// <summary>
    /// Starts a new round led by maxPlayer. Every seat below jumlahPlayer gets placeCard angka and
    /// lambang set to -1, maxNumb and place go to "0", and currentType goes to "6". The same
    /// false-then-true write of next as in NextMove signals the other clients.
    /// </summary>
    public void NextTurn(string maxPlayer)
    {
        FirebaseDatabase.DefaultInstance
          .GetReference(Room.type)
          .GetValueAsync().ContinueWithOnMainThread(task =>
          {
              if (task.IsFaulted)
              {
                  // Handle the error...
                  print("EROR");
              }
              else if (task.IsCompleted)
              {
                  DataSnapshot snapshot = task.Result;
                  if (snapshot.Child(Room.number).Value != null)
                  {
                      endTurn = false;
                      gaDapet = false;
                      fbaseCard.cangkulNumb = 0;
                      for (int i=0;i<fbaseData.jumlahPlayer;i++)
                      {
                          reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("placeCard").Child("angka").SetValueAsync(-1);
                          reference.Child(Room.type).Child(Room.number).Child("players").Child("player" + i).Child("placeCard").Child("lambang").SetValueAsync(-1);
                      }
                      reference.Child(Room.type).Child(Room.number).Child("players").Child(fbaseData.currPlayer).Child("time").SetValueAsync(0);
                      reference.Child(Room.type).Child(Room.number).Child("next").SetValueAsync("false");
                      reference.Child(Room.type).Child(Room.number).Child("maxNumb").SetValueAsync("0");
                      reference.Child(Room.type).Child(Room.number).Child("place").SetValueAsync("0");
                      reference.Child(Room.type).Child(Room.number).Child("maxPlayer").SetValueAsync(maxPlayer);
                      reference.Child(Room.type).Child(Room.number).Child("currentType").SetValueAsync("6");
                      reference.Child(Room.type).Child(Room.number).Child("currentPlayer").SetValueAsync(maxPlayer);
                      // totalPlayer comes from fbaseData.SisaPlayer applied to the snapshot read
                      // before these writes.
                      reference.Child(Room.type).Child(Room.number).Child("totalPlayer").SetValueAsync(fbaseData.SisaPlayer(snapshot));
                      fbaseCard.CardAble(snapshot, maxPlayer, 6, 0);
                      reference.Child(Room.type).Child(Room.number).Child("onCangkul").SetValueAsync("false");
                      reference.Child(Room.type).Child(Room.number).Child("next").SetValueAsync("true");
                  }
              }
          });
    }

    /// <summary>
    /// Only the text "true" has an effect: endGame is set and the rematch panel image is shown.
    /// </summary>
    void EndGame(object sender, ValueChangedEventArgs e)
    {
        if (e.Snapshot.Value != null)
        {
            if (e.Snapshot.Value.ToString() == "true")
            {
                endGame = true;
                uiPanel.panelImageRematch.gameObject.SetActive(true);
            }

        }
    }

    /// <summary>
    /// Marks player as quit by writing "2" to quit/count. It also sets the rematch refuse count to
    /// this client's rematch.refuseRematch plus one, so the stored value comes from the local copy
    /// rather than from the database.
    /// </summary>
    public void QuitFromGame(string player)
    {
        reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("quit").Child("count").SetValueAsync("2");
        reference.Child(Room.type).Child(Room.number).Child("rematch").Child("refuse").SetValueAsync(instance.rematch.refuseRematch + 1);
        // Sets lambang and angka of hand slots 0 through 53 to "-1".
        for (int i = 0; i < 54; i++)
        {
            reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("hand").Child(i.ToString()).Child("lambang").SetValueAsync("-1");
            reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("hand").Child(i.ToString()).Child("angka").SetValueAsync("-1");
        }
    }

    void OnDisable()
    {
        reference.Child(Room.type).Child(Room.number).Child("next").ValueChanged -= Call;
        reference.Child(Room.type).Child(Room.number).Child("endGame").ValueChanged -= EndGame;
    }
}
