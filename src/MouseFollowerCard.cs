using UnityEngine;
using UnityEngine.UI;

public class MouseFollowerCard : MonoBehaviour {

	public Image cardImage;
	public RectTransform rect;

	// Use this for initialization
	void Start () {
		// Starts hidden, and Update does not run while inactive.
		gameObject.SetActive (false);
	}

	public void Initialize (Sprite imageSprite) {
		cardImage.sprite = imageSprite;
	}

	// Update is called once per frame
	void Update () {
		// Tracks the first touch only.
		rect.position = Input.GetTouch (0).position;
	}
}
