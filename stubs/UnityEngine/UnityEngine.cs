// Stand-in for the Unity engine (not rebuilt): Unity's names for the members that src/ and the start
// call, plus Engine.Frame, one frame as the Unity player runs it, and Input.Click/Press for the user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public enum KeyCode { Tab, Return, Mouse0 }

	public struct Vector2 {
		public float x, y;
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static implicit operator Vector2(Vector3 v) => new Vector2 { x = v.x, y = v.y };
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public class Object {
		public string name;

		/// <summary>
		/// The object and its children leave the scene at once here, whereas Unity destroys them at
		/// the end of the frame. A component passed in is left in place, where Unity would remove
		/// it.
		/// </summary>
		public static void Destroy(Object obj) {
			if (obj is GameObject gameObject) {
				gameObject.transform.SetParent(null);
				foreach (Transform child in gameObject.transform) Destroy(child.gameObject);
				Engine.objects.Remove(gameObject);
			}
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public GameObject gameObject => this;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// Inactive children are searched here too, unlike Unity's GetComponentInChildren without
		/// includeInactive, which skips inactive GameObjects.
		/// </summary>
		public T GetComponentInChildren<T>() =>
			components.OfType<T>().Concat(transform.children.Select(c => c.gameObject.GetComponentInChildren<T>())).FirstOrDefault(c => c != null);

		public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component, IEnumerable {
		internal List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }

		public void SetParent(Transform newParent) {
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public void StartCoroutine(IEnumerator routine) {
			Engine.Routine running = new Engine.Routine { enumerator = routine };
			if (running.Step()) Engine.routines.Add(running);
		}
	}

	public class LineRenderer : Component {
		Vector3[] positions = new Vector3[0];

		public int positionCount {
			get => positions.Length;
			set => Array.Resize(ref positions, value);
		}

		public void SetPosition(int index, Vector3 position) => positions[index] = position;
		public Vector3 GetPosition(int index) => positions[index];
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public static class Application {
		public static string dataPath;
		/// <summary>
		/// Prints the address instead of opening it in a browser as Unity does.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
	}

	public static class Input {
		public static Vector3 mousePosition;
		internal static GameObject pointed;
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);

		/// <summary>The mouse is released over target in the next frame; a selectable target is selected.</summary>
		public static void Click(GameObject target) {
			pointed = target;
			up.Add(KeyCode.Mouse0);
			if (target?.GetComponent<UI.Selectable>() != null) EventSystem.current.currentSelectedGameObject = target;
		}

		/// <summary>The key goes down in the next frame.</summary>
		public static void Press(KeyCode key) => down.Add(key);
	}

	/// <summary>The Unity player's frame: Start once, then Update, for each active behaviour, then the coroutines.</summary>
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Routine> routines = new List<Routine>();
		public static bool Busy => routines.Count > 0;
		public static IEnumerable<GameObject> Active => objects.Where(o => o.activeInHierarchy);

		public static void Reset() {
			objects.Clear();
			routines.Clear();
		}

		public static void Frame() {
			if (EventSystem.current != null) EventSystem.current.focused = EventSystem.current.currentSelectedGameObject;
			Routine[] waiting = routines.ToArray();
			MonoBehaviour[] behaviours = Active.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
			foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started)) {
				behaviour.started = true;
				Call(behaviour, "Start");
			}
			foreach (MonoBehaviour behaviour in behaviours) Call(behaviour, "Update");
			foreach (Routine routine in waiting.Where(r => !r.Step())) routines.Remove(routine);
			Input.down.Clear();
			Input.up.Clear();
		}

		static void Call(MonoBehaviour behaviour, string method) =>
			behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);

		internal class Routine {
			internal IEnumerator enumerator;
			Stopwatch waited;
			float seconds;

			/// <summary>Runs to the next yield unless a WaitForSeconds runs; false once done.</summary>
			internal bool Step() {
				if (waited?.Elapsed.TotalSeconds < seconds) return true;
				if (!enumerator.MoveNext()) return false;
				// The wait is timed in real time from this yield, whereas Unity's WaitForSeconds
				// counts scaled game time.
				waited = Stopwatch.StartNew();
				seconds = (enumerator.Current as WaitForSeconds)?.seconds ?? 0;
				return true;
			}
		}
	}
}

namespace UnityEngine.EventSystems {
	public class EventSystem : MonoBehaviour {
		public static EventSystem current;
		public GameObject currentSelectedGameObject { get; internal set; }
		internal GameObject focused;
		public EventSystem() => current = this;
	}

	public class PointerEventData {
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult {
		public GameObject gameObject;
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text = "";
	}

	public class Selectable : Component {
		public void Select() => EventSystem.current.currentSelectedGameObject = gameObject;
	}

	public class Button : Selectable { }

	public class InputField : Selectable {
		/// <summary>As in Unity, a field takes focus at the end of the frame in which it is selected.</summary>
		public bool isFocused => EventSystem.current.focused == gameObject;
		public void ActivateInputField() => Select();
	}

	public class GraphicRaycaster : Component {
		/// <summary>Hits the element that the pointer is over, if it is shown.</summary>
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
			// The pointer position in eventData is ignored; whatever was last clicked is hit,
			// whereas Unity tests the position against each graphic.
			if (Input.pointed != null && Input.pointed.activeInHierarchy) resultAppendList.Add(new RaycastResult { gameObject = Input.pointed });
		}
	}
}
