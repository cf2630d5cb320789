/*
 * References to the in-game controls that GameController writes and toggles.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePanel : MonoBehaviour {

	public GameObject giveUpButton;
	public GameObject passTurnButton;
	public Text opponentText;
}
