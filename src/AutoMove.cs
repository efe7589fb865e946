/*
 * Automates a player's turn in a Firebase-backed card room. AutoBuang asks the room to stop its
 * timer, then reads the whole Room.type subtree. For the current player it then plays a random
 * playable hand card, draws, or handles a quitting player. Drawing can go through the AutoCangkul
 * coroutine, which keeps calling FbaseDraw until StopCangkul clears the shared onCangkul flag. The
 * Room statics give the database path, and Turn.instance holds the turn flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;
using Firebase.Unity.Editor;
using Firebase.Database;
using Firebase;
using Firebase.Extensions;

public class AutoMove : MonoBehaviour
{
	DatabaseReference reference;
	[HideInInspector] FireBaseData fbaseData;
	[HideInInspector] FireBaseCard fbaseCard;

	/// <summary>
	/// Scratch list of the hand slot numbers that the latest AutoBuang scan found playable; only
	/// the first ableCount entries mean anything.
	/// </summary>
	int[] index = new int[54];
	int indexPlace;

	void Awake()
	{
		FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://card-rooms.example/");
		reference = FirebaseDatabase.DefaultInstance.RootReference;
		fbaseData = GetComponent<FireBaseData>();
		fbaseCard = GetComponent<FireBaseCard>();
		// Keeps Update and coroutines, including the draw loop, running while the app is not in
		// focus.
		Application.runInBackground = true;
	}

	public void AutoBuang()
	{
		// berhenti timer dlu
		reference.Child(Room.type).Child(Room.number).Child("stopTimer").SetValueAsync("true");

		int ableCount = 0;

		FirebaseDatabase.DefaultInstance.GetReference(Room.type).GetValueAsync().ContinueWithOnMainThread(task =>
		{
			if (task.IsFaulted)
			{
				print("EROR");
			}
			else if (task.IsCompleted)
			{
				DataSnapshot snapshot = task.Result;
				//Auto buang
				int truePlace = int.Parse(snapshot.Child(Room.number).Child("players").Child(fbaseData.currPlayer).Child("placeCard").Child("lambang").Value.ToString());
				string onQuit = snapshot.Child(Room.number).Child("players").Child(fbaseData.currPlayer).Child("quit").Child("onQuit").Value.ToString();
				string count = snapshot.Child(Room.number).Child("players").Child(fbaseData.currPlayer).Child("quit").Child("count").Value.ToString();
				// Only acts when the player's placeCard lambang is -1. onQuit "false", or "true"
				// with count "0", gives a normal auto turn, and count "1" removes the player; any
				// other combination does nothing.
				if (truePlace == -1)
				{
					// jika bukan afk
					if (onQuit == "false" || (onQuit == "true" && count == "0"))
					{
						if (onQuit == "true")
						{
							// tambah jumlah afk
							reference.Child(Room.type).Child(Room.number).Child("players").Child(fbaseData.currPlayer).Child("quit").Child("count").SetValueAsync("1");
						}
						// Example: with handCount 5 and slots 1 and 3 able, index becomes [1, 3]
						// and ableCount 2, so Random.Range(0, 2) returns 0 or 1 and slot 1 or 3 is
						// removed.
						for (int i = 0; i < fbaseData.handCount; i++)
						{
							string CekPlace = snapshot.Child(Room.number).Child("players").Child(fbaseData.currPlayer).Child("hand").Child(i + "").Child("able").Value.ToString();
							if (CekPlace == "true")
							{
								index[ableCount] = i;
								ableCount++;

							}
						}

						if (ableCount > 0)
						{
							//buang  
							int numb = Random.Range(0, ableCount);
							fbaseCard.FbaseRemoveHand(index[numb], fbaseData.currPlayer);
						}
						else
						{
							if ((fbaseData.currType == 4) || (fbaseData.currType == 5)) // player gak bisa buang joker wktu u talon
							{
								Turn.instance.endTurn = true;
								Turn.instance.gaDapet = true;
								fbaseCard.FbaseCangkul(fbaseData.currPlayer);
							}
							else{
								if (tangkas.CardModel.instance.gameObject.activeInHierarchy)
								{
									StartCoroutine(AutoCangkul());
								}
								else{
									Turn.instance.endTurn = true;
									Turn.instance.gaDapet = true;
									fbaseCard.FbaseCangkul(fbaseData.currPlayer);
								}
							}
						}
					}
					else if (onQuit == "true" && count == "1")
					{
						// quit from game
						Turn.instance.QuitFromGame(fbaseData.currPlayer);

						// With more than two players left, the quitter's cards are dropped and the
						// win check runs for them; otherwise Room.player is passed to WinOrLose as
						// the winner.
						if (fbaseData.sisaPlayer > 2)
						{
							// force remove hand
							fbaseData.FbaseBuang(fbaseData.currType, -1, fbaseData.currPlayer);
							// check if player win
							fbaseData.WinOrLose(fbaseData.currPlayer, "false", snapshot);
						}
						else
						{
							// player win
							fbaseData.WinOrLose(Room.player, "true", snapshot);
						}
					}
				}

				/***** end of auto buang *****/
			}
		});
	}

	public IEnumerator AutoCangkul()
	{
		onCangkul = true;
		// Draws every half second until StopCangkul sets onCangkul false; the loop then ends after
		// its current wait.
		while (onCangkul)
		{
			fbaseCard.FbaseDraw();
			yield return new WaitForSeconds(0.5f);
		}
	}
	public bool onCangkul;
	public void StopCangkul()
	{
		onCangkul = false;
		StopCoroutine(AutoCangkul());
	}
}
