/*
 * Shows a titled message with either a single OK button or Yes and No buttons, keeping one
 * optional callback per button. HandleButton hides the panel before running the callback, so a
 * callback can open the panel again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WarningPanel : MonoBehaviour {

	public Text titleText;
	public Text messageText;
	public GameObject okButton;
	public GameObject yesButton;
	public GameObject noButton;

	private UnityAction[] actions;

	public void Enable(string title, string message, bool onlyOk, UnityAction yes, UnityAction no, UnityAction ok) {
		titleText.text = title;
		messageText.text = message;
		okButton.SetActive (onlyOk);
		yesButton.SetActive (!onlyOk);
		noButton.SetActive (!onlyOk);
		actions = new UnityAction[] { yes, no, ok };
		gameObject.SetActive (true);
	}

	public void HandleButton(int index) { // 0: Yes, 1: No, 2: OK
		gameObject.SetActive (false);
		if (actions [index] != null)
			actions [index] ();
	}
}
