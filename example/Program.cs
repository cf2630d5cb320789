// The Unity host's part: builds a player's scene; Main runs two side by side, each in its own load context.
using System;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;

/// <summary>
/// Each field initializer runs Add, which names the new object after its component type; that is
/// the name the GetSingleton methods pass to GameObject.Find.
/// </summary>
public class Scene {
	public PhotonController photonController = Add<PhotonController>();
	public GUIManager gui = Add<GUIManager>();
	public GameController gameController = Add<GameController>();
	public MouseFollowerCard card = Add<MouseFollowerCard>();

	public Scene(string nickname, int level, string latestVersion) {
		Application.version = "1.0";
		Application.identifier = "com.cardgame";
		// The PhotonView's Update is what runs this player's queued network messages each frame.
		photonController.gameObject.AddComponent<PhotonView>();
		// The BotController is not kept in a field; other code reaches it by name through
		// GetSingleton.
		Add<BotController>();
		gameController.player = new Player { playerNickname = nickname, level = level };
		gameController.latestVersion = latestVersion;
		gui.loadingPanel.SetActive(true);
	}

	static T Add<T>() where T : Component {
		T c = new GameObject(typeof(T).Name).AddComponent<T>();
		Fill(c);
		return c;
	}

	// Wires each empty reference field to a new hidden object.
	static void Fill(object c) {
		foreach (FieldInfo f in c.GetType().GetFields())
			if (f.GetValue(c) == null && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) {
				GameObject g = new GameObject(f.Name);
				g.SetActive(false);
				f.SetValue(c, f.FieldType == typeof(GameObject) ? g : g.AddComponent(f.FieldType));
				Fill(f.GetValue(c));
			}
	}

	public void Frame() => GameObject.Frame();

	/// <summary>
	/// Replaces the touch list with a single touch at (x, y).
	/// </summary>
	public void Touch(float x, float y) => Input.touches = new() { new() { position = new() { x = x, y = y } } };

	/// <summary>
	/// Each call makes a new Phone, so each scene gets its own copy of the static state. The result
	/// is dynamic because the Scene type from that context is a different type from this Scene.
	/// </summary>
	public static dynamic Load(string nickname, int level = 1, string latestVersion = "1.0") {
		Assembly example = new Phone().LoadFromAssemblyName(typeof(Scene).Assembly.GetName());
		return Activator.CreateInstance(example.GetType("Scene"), nickname, level, latestVersion);
	}

	/// <summary>
	/// Only Game and Example are loaded afresh here; any other assembly falls back to the default
	/// context and is shared by every player.
	/// </summary>
	class Phone : AssemblyLoadContext {
		protected override Assembly Load(AssemblyName name) =>
			name.Name is "Game" or "Example" ? LoadFromAssemblyPath(AppContext.BaseDirectory + name.Name + ".dll") : null;
	}

	/// <summary>
	/// Frames interleave: every player runs frame i before any player runs frame i + 1.
	/// </summary>
	public static void Run(int frames, params dynamic[] players) {
		for (int i = 0; i < frames; i++)
			foreach (dynamic p in players)
				p.Frame();
	}

	static void Main() {
		dynamic[] players = { Load("Ann", 3), Load("Bob", 5) };
		Run(30, players);
		foreach (dynamic p in players)
			Console.WriteLine(p.gameController.player.playerNickname + " reached the main panel: " + p.gui.mainPanel.activeSelf);
	}
}
