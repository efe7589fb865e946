/*
 * Maps a suit and value to a card sprite and exposes itself as a singleton that Card and AutoMove
 * read. GetSprite indexes the four suit arrays by value for suits 0 to 3, uses the first joker
 * sprite for 4 and 5 whatever the value, returns cardBack for 6 and null for anything else. A tap
 * on its collider while more than one player remains disables that collider and the highlight and
 * runs AutoBuang.
 */
using UnityEngine;

namespace tangkas
{
	public class CardModel : MonoBehaviour
	{
		public FireBaseCard fbaseCard;
		public FireBaseData fbaseData;
		public static CardModel instance;

		public GameObject highlight;

		private Sprite cardSprite;

		public Sprite[] faces;
		public Sprite cardBack;

		// *** urutan lambang *** //
		// 0	= DIAMONDS
		// 1	= CLOVERS
		// 2	= HEARTS
		// 3	= SPADES
		// 4	= JOKER
		public Sprite[] DIAMONDS;
		public Sprite[] CLOVERS;
		public Sprite[] HEARTS;
		public Sprite[] SPADES;
		public Sprite[] JOKERRED;
		public Sprite[] JOKERBLACK;

		public int bagiPlayer = 7;
		bool endDraw;

		//Untuk ngecek tap card agar tidak tembus tembus
		[HideInInspector]
		public Collider2D col;

		void Awake()
		{
			instance = this;
			col = GetComponent<Collider2D>();
		}

		void OnMouseDown()
		{
			if(fbaseData.sisaPlayer > 1)
			{
				col.enabled = false;
				highlight.SetActive(false);
				//call auto buang
				Turn.instance.auto.AutoBuang();
			}
		}

		//Identitas Card apa
		public Sprite GetSprite(int simbolKartu, int nilaiKartu)
		{
			Sprite cardSprite = null;

			if (simbolKartu == 0)
			{
				cardSprite = DIAMONDS[nilaiKartu];
			}
			else if (simbolKartu == 1)
			{
				cardSprite = CLOVERS[nilaiKartu];
			}
			else if (simbolKartu == 2)
			{
				cardSprite = HEARTS[nilaiKartu];
			}
			else if (simbolKartu == 3)
			{
				cardSprite = SPADES[nilaiKartu];
			}
			else if (simbolKartu == 4)
			{
				cardSprite = JOKERRED[0];
			}
			else if (simbolKartu == 5)
			{
				cardSprite = JOKERBLACK[0];
			}
			else if( simbolKartu == 6)
			{
				cardSprite = cardBack;
			}

			return cardSprite;
		}
	}
}
