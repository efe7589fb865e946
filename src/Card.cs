/*
 * Keeps one on-screen card in step with its hand slot in the Firebase room. Start works out the
 * slot from the card's sibling position and the owning player from the parent's Sync. SetEnabler
 * then subscribes to that slot's lambang, angka and able values. SyncCard re-reads the room to
 * pick the face or back sprite, and SyncAble sets whether the card may be played. Update turns
 * those values into collider and highlight state, Remove plays the card, and OnDisable drops the
 * subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Unity.Editor;
using Firebase.Database;
using Firebase;
using Firebase.Extensions;

public class Card : MonoBehaviour
{
	DatabaseReference reference;
	Sync sync;

	public SpriteRenderer spriteRender;
	public int cardType = -1;
	public int cardNumb = -1;
	public int cardIndex = -1;
	public bool able;
	public Collider2D col;
	public int indexPlace;
	public SpriteRenderer highlight;

	void Awake()
	{
		FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://card-rooms.example/");
		reference = FirebaseDatabase.DefaultInstance.RootReference;
		spriteRender = GetComponent<SpriteRenderer>();
		col = GetComponent<Collider2D>();
	}

	void Start()
	{
		if (transform.parent != null)
		{
			// Sibling index is offset by one: the card at sibling 1 is hand slot 0, and Remove
			// uses the same offset.
			cardIndex = transform.GetSiblingIndex() - 1;
			sync = transform.parent.gameObject.GetComponent<Sync>();
			if (transform.parent.gameObject.name != "Player0")
			{
				transform.GetChild(0).gameObject.SetActive(false);
			}
			if (transform.parent.gameObject.tag == "Player0")
			{
				gameObject.name = " Hand Card " + cardIndex;
			}
			SetEnabler();
		}
	}

	void Update()
	{
		if (gameObject.tag == "Card")
		{
			highlight.sortingOrder = spriteRender.sortingOrder + 1;
			
			// Empty slots have cardType -1 and lose their collider, so taps pass through them;
			// jokers (types 4 and 5) always count as value 15.
			if (cardType == -1)
			{
				col.enabled = false;
			}
			else
			{
				if ((cardType == 4) || (cardType == 5))
				{
					cardNumb = 15;
				}
				col.enabled = true;
			}

			// The highlight overlay shows only on a card that has a sprite and is not playable.
			if (able == true)
			{
				highlight.enabled = false;
			}
			else if (spriteRender.sprite == null)
			{
				highlight.enabled = false;
			}
			else if (able == false)
			{
				highlight.enabled = true;
			}
		}
	}

	private void SetEnabler()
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

				// Subscribes only when the owning player's node exists. Both lambang and angka
				// feed SyncCard, which re-reads both values, so either change leaves the sprite
				// matching the latest pair.
				if ((gameObject.tag == "Card") && (snapshot.Child(Room.number).Child("players").Child(sync.syncPlayer).Value != null))
				{
					reference.Child(Room.type).Child(Room.number).Child("players").Child(sync.syncPlayer).Child("hand").Child(cardIndex+"").Child("lambang").ValueChanged += SyncCard;
					reference.Child(Room.type).Child(Room.number).Child("players").Child(sync.syncPlayer).Child("hand").Child(cardIndex + "").Child("angka").ValueChanged += SyncCard;
					reference.Child(Room.type).Child(Room.number).Child("players").Child(sync.syncPlayer).Child("hand").Child(cardIndex+"").Child("able").ValueChanged += SyncAble;
				}
			}
		});
	}

	void SyncAble(object sender, ValueChangedEventArgs e)
	{
		if (Turn.instance.fbaseData.sisaPlayer > 1)
		{
			// Only cards under Player0 take up able changes; other hands ignore them.
			if (gameObject.tag == "Card" && e.Snapshot.Value != null && transform.parent.gameObject.name == "Player0")
			{
				if (e.Snapshot.Value.ToString() == "true")
				{
					able = true;
				}
				else
				{
					able = false;
				}
			}
		}
	}
	void SyncCard(object sender, ValueChangedEventArgs e)
	{
		if (Turn.instance.fbaseData.sisaPlayer > 1)
		{
			if (e.Snapshot.Value != null)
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
						cardType = int.Parse(snapshot.Child(Room.number).Child("players").Child(sync.syncPlayer).Child("hand").Child(cardIndex + "").Child("lambang").Value.ToString());
						cardNumb = int.Parse(snapshot.Child(Room.number).Child("players").Child(sync.syncPlayer).Child("hand").Child(cardIndex + "").Child("angka").Value.ToString());
						// The Player0-tagged hand shows card faces, other hands show the back
						// sprite (type 6), and a type of -1 clears the slot.
						if (cardType > -1)
						{
							if (transform.parent.gameObject.tag == "Player0")
							{
								spriteRender.sprite = tangkas.CardModel.instance.GetSprite(cardType, cardNumb);
							}
							else
							{
								//Back facecard
								spriteRender.sprite =tangkas.CardModel.instance.GetSprite(6, 0);
							}
						}
						else{
							spriteRender.sprite = null;
						}
					}
				});
			}
		}
	}
	
	public void Remove()
	{
		// Only a playable card acts. The room timer is stopped first, then the slot at the same
		// sibling offset is removed from Room.player's hand.
		if (able == true && gameObject.tag == "Card")
		{
			reference.Child(Room.type).Child(Room.number).Child("stopTimer").SetValueAsync("true");
			Turn.instance.fbaseCard.FbaseRemoveHand(transform.GetSiblingIndex() - 1, Room.player);
		}
	}

	void OnDisable()
	{
	
		// Unsubscribing needs the same path and handler, so cardIndex and sync.syncPlayer must be
		// unchanged since SetEnabler ran.
		if (gameObject.tag == "Card")
		{
			reference.Child(Room.type).Child(Room.number).Child("players").Child(sync.syncPlayer).Child("hand").Child(cardIndex+"").Child("lambang").ValueChanged -= SyncCard;
			reference.Child(Room.type).Child(Room.number).Child("players").Child(sync.syncPlayer).Child("hand").Child(cardIndex+"").Child("angka").ValueChanged -= SyncCard;
			reference.Child(Room.type).Child(Room.number).Child("players").Child(sync.syncPlayer).Child("hand").Child(cardIndex+"").Child("able").ValueChanged -= SyncAble;
		}
	}

}
