/*
 * Counts matchmakingTime seconds from Initialize; if the panel is still shown then, it hides
 * itself and tells PhotonController that matchmaking timed out.
 */
using UnityEngine;

public class MatchmakingPanel : MonoBehaviour {

	public float matchmakingTime = 30.0f;

	private float startTime;

	public void Initialize() {
		startTime = Time.time;
		gameObject.SetActive (true);
	}

	void Update() {
		if (Time.time - startTime > matchmakingTime) {
			gameObject.SetActive (false);
			PhotonController.GetSingleton ().OnMatchmakingTimeout ();
		}
	}
}
