// Stand-in for Unity's engine (UnityEngine): the scene's objects, components and transforms, with only the members
// that the scripts call. It draws nothing; Host runs the frames that Unity would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string _name;
		public virtual string name { get { return _name; } set { _name = value; } }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var clone = _Clone((GameObject)original, null);
			clone.name = original.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return clone;
		}

		// clones the object with its children and its components (their field values copied)
		private static GameObject _Clone(GameObject original, Transform parent)
		{
			var clone = new GameObject(original.name);
			clone.layer = original.layer;
			clone.tag = original.tag;
			clone.transform.parent = parent;
			clone.transform.localPosition = original.transform.localPosition;
			clone.transform.localRotation = original.transform.localRotation;
			clone.transform.localScale = original.transform.localScale;
			foreach( var component in original.components )
			{
				var copy = (Component)component.MemberwiseClone();
				copy.gameObject = clone;
				copy.started = false;
				clone.components.Add(copy);
			}
			foreach( var component in clone.components )
			{
				component.Send("Awake");
			}
			foreach( Transform child in original.transform )
			{
				_Clone(child.gameObject, clone.transform);
			}
			return clone;
		}

		// destroys the object and its children at once, calling OnDestroy
		public static void Destroy(Object obj)
		{
			var g = (GameObject)obj;
			if( g.destroyed )
			{
				return;
			}
			g.destroyed = true;
			foreach( Transform child in g.transform )
			{
				Destroy(child.gameObject);
			}
			foreach( var component in g.components )
			{
				component.Send("OnDestroy");
			}
			GameObject.scene.Remove(g);
			g.transform.parent = null;
		}

		// there is one scene and it is never unloaded
		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static Object FindObjectOfType(Type type)
		{
			return GameObject.scene.SelectMany(g => g.components).FirstOrDefault(c => type.IsInstanceOfType(c));
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool destroyed;

		public readonly Transform transform;
		public int layer;
		public string tag = "Untagged";

		// joins the scene
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			scene.Add(this);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			component.gameObject = this;
			components.Add(component);
			component.Send("Awake");
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			return components.OfType<T>().FirstOrDefault();
		}

		// calls that method on each of the object's components
		public void SendMessage(string methodName)
		{
			foreach( var component in components.ToArray() )
			{
				component.Send(methodName);
			}
		}

		// a plain name, or a path "A/B": a child B of an object named A anywhere in the hierarchy
		public static GameObject Find(string name)
		{
			if( name == null )
			{
				return null;
			}
			var path = name.Split('/');
			var found = scene.Where(g => g.name == path[0]);
			foreach( var part in path.Skip(1) )
			{
				found = found.SelectMany(g => g.transform.children).Where(t => t.name == part).Select(t => t.gameObject);
			}
			return found.FirstOrDefault();
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var g = new GameObject(type.ToString());
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>();
			return g;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		internal bool started;

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Camera camera { get { return gameObject.camera; } }
		public GUIText guiText { get { return gameObject.GetComponent<GUIText>(); } }

		// calls the script's method of that name, private or public, if it has one
		internal void Send(string methodName)
		{
			for( var type = GetType(); type != typeof(Component); type = type.BaseType )
			{
				var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if( method != null )
				{
					method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
					return;
				}
			}
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform _parent;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition) + _parent.position; }
			set { localPosition = _parent == null ? value : Vector3.Scale(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), Vector3.Inverse(_parent.lossyScale)); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		// the world position, rotation and scale stay as they were
		public Transform parent
		{
			get { return _parent; }
			set
			{
				var p = position;
				var r = rotation;
				var s = lossyScale;
				if( _parent != null )
				{
					_parent.children.Remove(this);
				}
				_parent = value;
				if( _parent != null )
				{
					_parent.children.Add(this);
				}
				position = p;
				rotation = r;
				localScale = _parent == null ? s : Vector3.Scale(s, Vector3.Inverse(_parent.lossyScale));
			}
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		// degrees, about the object's own axes
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}
	}

	// the frame loop that Unity runs, for the host program alone
	public static class Host
	{
		public static void Frame()
		{
			// Start once for each component before its first Update, components added during another's Start included
			MonoBehaviour[] fresh;
			while( (fresh = _Live().Where(b => !b.started).ToArray()).Length > 0 )
			{
				foreach( var behaviour in fresh )
				{
					behaviour.started = true;
					behaviour.Send("Start");
				}
			}
			_Call(_Live(), "Update");
			_Call(_Live(), "LateUpdate");
			foreach( var camera in GameObject.scene.SelectMany(g => g.components).OfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray() )
			{
				var		behaviours = camera.gameObject.components.OfType<MonoBehaviour>().ToArray();
				_Call(behaviours, "OnPreRender");
				_Call(behaviours, "OnPostRender");
			}
		}

		// destroys every object
		public static void Quit()
		{
			foreach( var g in GameObject.scene.Where(g => g.transform.parent == null).ToArray() )
			{
				Object.Destroy(g);
			}
		}

		// takes the object and its children out of the scene: a prefab asset that Instantiate clones
		public static GameObject Asset(GameObject g)
		{
			GameObject.scene.Remove(g);
			foreach( Transform child in g.transform )
			{
				Asset(child.gameObject);
			}
			return g;
		}

		private static MonoBehaviour[] _Live()
		{
			return GameObject.scene.SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
		}

		private static void _Call(MonoBehaviour[] behaviours, string methodName)
		{
			foreach( var behaviour in behaviours )
			{
				if( !behaviour.gameObject.destroyed && behaviour.enabled )
				{
					behaviour.Send(methodName);
				}
			}
		}
	}
}
