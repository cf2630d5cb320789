// Stand-in for the Unity engine: a scene of named objects and the frame that runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public static T[] FindObjectsOfType<T>() => GameObject.all.Where(g => g.activeSelf).SelectMany(g => g.GetComponents<T>()).ToArray();
	}

	public class Component : Object {
		public GameObject gameObject;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component {
		internal bool started;
		internal List<(string name, float time)> invokes = new();
		public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time));
		public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.name == methodName);

		internal void Call(string methodName, object[] args = null) =>
			GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
	}

	public class GameObject : Object {
		internal static List<GameObject> all = new();
		public string name;
		public bool activeSelf = true;
		List<Component> components = new();

		public GameObject(string name) {
			this.name = name;
			all.Add(this);
		}

		public GameObject gameObject => this;
		public static GameObject Find(string name) => all.FirstOrDefault(g => g.activeSelf && g.name == name);
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		public void SetActive(bool value) => activeSelf = value;

		public Component AddComponent(Type type) {
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public static void Frame() {
			foreach (MonoBehaviour b in FindObjectsOfType<MonoBehaviour>())
				if (!b.started) {
					b.started = true;
					b.Call("Start");
				}
			foreach (MonoBehaviour b in FindObjectsOfType<MonoBehaviour>())
				b.Call("Update");
			// In this stub time advances a fixed 0.1 seconds per frame, unlike Unity, where
			// Time.time follows elapsed time and cannot be set.
			Time.time += 0.1f;
			foreach (MonoBehaviour b in all.SelectMany(g => g.GetComponents<MonoBehaviour>()).ToArray())
				foreach (var i in b.invokes.Where(d => d.time <= Time.time).ToArray()) {
					b.invokes.Remove(i);
					b.Call(i.name);
				}
		}
	}

	public static class Time { public static float time; }

	public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

	public static class Application {
		/// <summary>
		/// These are writable fields here, whereas Unity's Application.version and identifier are
		/// read-only.
		/// </summary>
		public static string version, identifier;
		/// <summary>
		/// OpenURL only prints the address in this stub, unlike Unity, which opens it.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine(url);
	}

	public static class Random { public static int Range(int min, int max) => System.Random.Shared.Next(min, max); }

	public struct Vector2 { public float x, y; }

	public struct Vector3 {
		public float x, y;
		public static implicit operator Vector3(Vector2 v) => new Vector3 { x = v.x, y = v.y };
	}

	public struct Touch { public Vector2 position; }

	public static class Input {
		public static List<Touch> touches = new();
		public static Touch GetTouch(int index) => touches[index];
	}

	public class RectTransform : Component { public Vector3 position; }

	public class Sprite {}
}

namespace UnityEngine.UI {
	public class Image : Component { public Sprite sprite; }

	public class Text : Component { public string text; }
}

namespace UnityEngine.Events {
	public delegate void UnityAction();
}
