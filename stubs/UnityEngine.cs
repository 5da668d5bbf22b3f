// Stand-in for the Unity engine, not the engine: the members that src/ and the host call. No renderer,
// physics or sound device: a scene of GameObjects, frames the host steps (Engine), coroutines, and a
// printed line for what would go to a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;
		
		// As in Unity, an object reads false once it is destroyed.
		public static implicit operator bool(Object o) => o != null && !o.destroyed;
		
		// Takes effect at the end of the frame.
		public static void Destroy(Object obj) => Engine.pending.Add((GameObject)obj);
		
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = Copy((GameObject)original, map);
			copy.name = original.name + "(Clone)";
			copy.transform.position = position;
			// Inspector fields that point inside the copied hierarchy point at the copies, as in Unity.
			foreach (Component c in map.Values.OfType<Component>())
			{
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				{
					if (f.GetValue(c) is Object value && map.TryGetValue(value, out Object mapped))
					{
						f.SetValue(c, mapped);
					}
				}
			}
			foreach (MonoBehaviour b in map.Values.OfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy))
			{
				b.Wake();
			}
			return copy;
		}
		
		static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(original.name) { tag = original.tag, active = original.active };
			map[original] = copy;
			foreach (Component c in original.components)
			{
				Component clone = (Component)c.MemberwiseClone();
				clone.gameObject = copy;
				copy.components.Add(clone);
				map[c] = clone;
			}
			foreach (Transform child in original.transform.children)
			{
				GameObject childCopy = Copy(child.gameObject, map);
				childCopy.transform.parent = copy.transform;
				childCopy.transform.local = child.local;
			}
			return copy;
		}
	}
	
	public class GameObject : Object
	{
		public string tag = "Untagged";
		public Transform transform;
		internal bool active = true;
		internal List<Component> components = new List<Component>();
		
		// A new object stands in the scene, as a root.
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.roots.Add(this);
		}
		
		public bool activeSelf => active;
		// As in Unity, a prefab kept out of the scene is not active in the hierarchy.
		public bool activeInHierarchy => active && (transform.parent == null ? Engine.roots.Contains(this) : transform.parent.gameObject.activeInHierarchy);
		
		public void SetActive(bool value) => active = value;
		
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		
		// Awake and OnEnable run at once on an active scene object.
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T { gameObject = this };
			components.Add(c);
			if (activeInHierarchy)
			{
				(c as MonoBehaviour)?.Wake();
			}
			return c;
		}
		
		public static GameObject Find(string name) => Engine.Scene().Find(g => g.name == name);
		
		public static GameObject FindGameObjectWithTag(string tag) => Engine.Scene().Find(g => g.tag == tag);
		
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Scene().Where(g => g.tag == tag).ToArray();
		
		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
			{
				received |= b.Call(methodName, value);
			}
			if (!received)
			{
				Debug.Log("SendMessage " + methodName + " has no receiver!");
			}
		}
	}
	
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}
	
	public class Transform : Component
	{
		internal Vector3 local;
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		
		public Vector3 position
		{
			get => parentTransform == null ? local : parentTransform.position + local;
			set => local = parentTransform == null ? value : value - parentTransform.position;
		}
		
		// A new parent keeps the world position, as in Unity.
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 world = position;
				Engine.Detach(gameObject);
				parentTransform = value;
				if (value == null)
				{
					Engine.roots.Add(gameObject);
				}
				else
				{
					value.children.Add(this);
				}
				position = world;
			}
		}
		
		public Transform root => parentTransform == null ? this : parentTransform.root;
	}
	
	public class MonoBehaviour : Component
	{
		internal bool started;
		
		public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		
		public void StartCoroutine(string methodName) => Engine.StartCoroutine(this, (IEnumerator)Method(methodName).Invoke(this, null), methodName);
		
		public void StopCoroutine(string methodName)
		{
			foreach (Routine r in Engine.routines)
			{
				r.done |= r.owner == this && r.name == methodName;
			}
		}
		
		internal void Wake()
		{
			Call("Awake");
			Call("OnEnable");
		}
		
		MethodInfo Method(string name) => GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		
		internal bool Call(string methodName, object value = null)
		{
			MethodInfo m = Method(methodName);
			if (m != null)
			{
				Engine.Guard(() => m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
			}
			return m != null;
		}
	}
	
	class Routine
	{
		public MonoBehaviour owner;
		public IEnumerator body;
		public string name;
		public object wait;
		public int frame;
		public float until;
		public bool done;
	}
	
	public class WaitForSeconds
	{
		internal float seconds;
		
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}
	
	public class WaitForEndOfFrame
	{
	}
	
	// The host's side of the engine: it keeps prefabs out of the scene, feeds input and steps frames.
	public static class Engine
	{
		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<GameObject> pending = new List<GameObject>();
		internal static List<Routine> routines = new List<Routine>();
		static int frame;
		
		// Takes the object out of the scene, so that only its copies run, and lets Resources.Load serve it.
		public static GameObject Prefab(GameObject prefab)
		{
			roots.Remove(prefab);
			Resources.prefabs[prefab.name] = prefab;
			return prefab;
		}
		
		public static void Tap() => Input.mouse = true;
		
		public static void Press(KeyCode key) => Input.down.Add(key);
		
		public static void Release(KeyCode key) => Input.up.Add(key);
		
		// Unloads the scene: what was in it is disabled and destroyed, and time runs at full speed.
		public static void Reset()
		{
			roots.ForEach(Kill);
			roots.Clear();
			routines.Clear();
			pending.Clear();
			Time.timeScale = 1;
			Advertisements.Advertisement.showingUntil = -1;
			AdMobAndroid.banner = AdMobAndroid.interstitial = false;
		}
		
		public static void Run(float seconds)
		{
			for (int i = 0; i < Math.Round(seconds * 60); i++)
			{
				Step();
			}
		}
		
		// One frame of 1/60 s times timeScale: Start and Update, coroutines, end of frame, destruction, input cleared.
		public static void Step()
		{
			frame++;
			Time.time += Time.deltaTime;
			MonoBehaviour[] behaviours = Scene().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
			foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
			{
				b.started = true;
				b.Call("Start");
			}
			foreach (MonoBehaviour b in behaviours)
			{
				b.Call("Update");
			}
			foreach (Routine r in routines.Where(r => r.wait is WaitForSeconds ? Time.time >= r.until : !(r.wait is WaitForEndOfFrame) && r.frame < frame).ToArray())
			{
				Advance(r);
			}
			foreach (Routine r in routines.Where(r => r.wait is WaitForEndOfFrame).ToArray())
			{
				Advance(r);
			}
			pending.ForEach(Detach);
			pending.ForEach(Kill);
			pending.Clear();
			routines.RemoveAll(r => r.done);
			Input.mouse = false;
			Input.down.Clear();
			Input.up.Clear();
		}
		
		// Runs the routine at once up to its first yield; an owner of null is the engine's own.
		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body, string name)
		{
			var r = new Routine { owner = owner, body = body, name = name };
			routines.Add(r);
			Advance(r);
		}
		
		static void Advance(Routine r)
		{
			bool more = false;
			if (!r.done && (r.owner == null || !r.owner.destroyed))
			{
				Guard(() => more = r.body.MoveNext());
			}
			r.done |= !more;
			r.wait = more ? r.body.Current : null;
			r.frame = frame;
			r.until = Time.time + ((r.wait as WaitForSeconds)?.seconds ?? 0);
		}
		
		// A script's exception is printed and the frame goes on, as in Unity's console.
		public static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.Log(e.InnerException ?? e);
			}
		}
		
		// The active objects of the scene, roots first.
		internal static List<GameObject> Scene()
		{
			List<GameObject> list = roots.FindAll(g => g.active);
			for (int i = 0; i < list.Count; i++)
			{
				list.AddRange(list[i].transform.children.ConvertAll(t => t.gameObject).FindAll(g => g.active));
			}
			return list;
		}
		
		internal static void Detach(GameObject g)
		{
			if (g.transform.parent == null)
			{
				roots.Remove(g);
			}
			else
			{
				g.transform.parent.children.Remove(g.transform);
			}
		}
		
		static void Kill(GameObject g)
		{
			g.destroyed = true;
			foreach (Component c in g.components)
			{
				c.destroyed = true;
				(c as MonoBehaviour)?.Call("OnDisable");
			}
			g.transform.children.ForEach(t => Kill(t.gameObject));
		}
	}
	
	public struct Vector3
	{
		public float x, y, z;
		
		public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
		
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	}
	
	// Nothing is drawn, so a rotation has no effect.
	public struct Quaternion
	{
		public static Quaternion identity => new Quaternion();
		
		public static Quaternion Euler(float x, float y, float z) => identity;
	}
	
	public struct Color
	{
		public float r, g, b, a;
		
		public static Color gray => new Color { r = 0.5f, g = 0.5f, b = 0.5f, a = 1 };
		public static Color white => new Color { r = 1, g = 1, b = 1, a = 1 };
	}
	
	public static class Time
	{
		public static float timeScale = 1;
		public static float time;
		public static float deltaTime => timeScale / 60;
	}
	
	public enum KeyCode
	{
		UpArrow,
		DownArrow,
		LeftArrow,
		RightArrow
	}
	
	// Fed by the host through Engine; what it gets lasts one frame.
	public static class Input
	{
		internal static bool mouse;
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> up = new HashSet<KeyCode>();
		
		public static bool GetMouseButtonDown(int button) => button == 0 && mouse;
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
	}
	
	// Kept in memory for the run.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs = new Dictionary<string, object>();
		
		static T Get<T>(string key, T defaultValue) => prefs.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key) => Get(key, 0f);
		public static string GetString(string key) => Get(key, "");
		public static void SetInt(string key, int value) => prefs[key] = value;
		public static void SetFloat(string key, float value) => prefs[key] = value;
		public static void SetString(string key, string value) => prefs[key] = value;
		public static void DeleteKey(string key) => prefs.Remove(key);
		public static void DeleteAll() => prefs.Clear();
		public static void Save() { }
	}
	
	public static class Resources
	{
		internal static Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
		
		public static Object Load(string path) => prefabs.GetValueOrDefault(path);
	}
	
	public class Camera : Component
	{
		public float nearClipPlane;
		
		public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
	}
	
	public class AudioClip : Object
	{
	}
	
	public class AudioSource : Component
	{
		float level = 1;
		
		public float volume
		{
			get => level;
			set => level = Math.Clamp(value, 0, 1);
		}
		
		public void PlayOneShot(AudioClip clip) => Debug.Log("sound: " + clip.name);
	}
	
	public static class AudioListener
	{
		public static float volume = 1;
	}
	
	public class Collider : Component
	{
	}
	
	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 velocity;
		
		// One physics step of 0.02 s on a body of mass 1; a kinematic body takes no force.
		public void AddForce(Vector3 force)
		{
			if (!isKinematic)
			{
				velocity += force * 0.02f;
			}
		}
	}
	
	public static class Application
	{
		public static void OpenURL(string url) => Debug.Log("open URL: " + url);
	}
	
	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}
}
