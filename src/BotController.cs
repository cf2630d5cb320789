/*
 * Applies an opponent's move to the board unless it is a pass, then gives the turn back; the
 * instance is looked up by name once and cached.
 */
using UnityEngine;

public class BotController : MonoBehaviour {

	private static BotController singleton = null;

	public static BotController GetSingleton() {
		if (singleton == null)
			singleton = GameObject.Find ("BotController").GetComponent<BotController>();
		return singleton;
	}

	public void PlayOpponentMove(int cardId, int slotId, bool passTurn) {
		if (!passTurn)
			GameController.GetSingleton ().board [slotId] = cardId;
		GameController.GetSingleton ().SetTurn (true);
	}
}
