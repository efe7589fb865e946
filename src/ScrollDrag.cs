using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Pins the scrollbar at 0 every frame until the first drag begins on this object.
/// </summary>
public class ScrollDrag : MonoBehaviour, IBeginDragHandler {

	public Scrollbar scrollbar;
	public bool onDrag = false;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (!onDrag) {
			// Reapplied each frame so layout or content changes cannot move it before the first
			// drag.
			scrollbar.value = 0;
		}
	}

	 public void OnBeginDrag(PointerEventData e)
    {
        // Never reset here, so the pin stays off after the first drag.
        onDrag = true;
    }
}
