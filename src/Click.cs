/*
 * Turns screen touches into card plays. Each new touch is ray-tested at its world point against
 * layerMask. Starting from the first hit, any hit further along z that carries a Card with
 * cardType above -1 replaces it, and the chosen card's Remove is called. The event system is
 * switched back on whenever no finger is down.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Click : MonoBehaviour
{
	public float rayLength = Mathf.Infinity; //Raycast
	public LayerMask layerMask; // use this to target layer with your raycast
	public GameObject[] panel;
	public EventSystem eventSystem;
	GameObject card;

	void Update()
	{
		for(int i = 0; i < Input.touchCount; i++)
		{
			if (Input.GetTouch(i).phase == TouchPhase.Began)
			{ 
				Vector2 touchPos = Camera.main.ScreenToWorldPoint( Input.GetTouch(i).position );

				// A zero direction makes this a point test, so every collider under the touch is
				// returned.
				RaycastHit2D[] hits = Physics2D.RaycastAll(touchPos, Vector2.zero, rayLength, (int)layerMask);

				if (hits.Length > 0)
				{
					// set bahwa hits pertama terpilih
					card = hits[0].collider.gameObject;
					for (int index = 0; index < hits.Length; index++)
					{ 
						// cek apakah ada yg lebih depan
						if( (card.gameObject.transform.position.z < hits[index].collider.gameObject.transform.position.z) && (hits[index].collider.gameObject.GetComponent<Card>() != null) && (hits[index].collider.gameObject.GetComponent<Card>().cardType > -1) )
						{
							card = hits[index].collider.gameObject;
						}
					}

					if (card.gameObject.GetComponent<Card>() != null)
					{
						// remove card
						card.GetComponent<Card>().Remove();
					}
				}
			} 
		}

		if(Input.touchCount == 0)
		{
			eventSystem.gameObject.SetActive(true);
		}
	}

	void HideIfClickedOutside(GameObject panel, Vector3 touchPos)
	{
		// Turns UI input off while the mouse is held outside an active panel, and back on
		// otherwise.
		if( Input.GetMouseButton(0) && panel.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint( panel.GetComponent<RectTransform>(), touchPos, Camera.main ) )
		{
			eventSystem.gameObject.SetActive(false);
		}
		else
		{
			eventSystem.gameObject.SetActive(true);
		}
	}

}
