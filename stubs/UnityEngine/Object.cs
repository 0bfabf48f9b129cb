// Plain stand-in for UnityEngine's object model: Object, Component, Behaviour, MonoBehaviour, GameObject, Transform.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Base of engine objects. A destroyed object compares equal to null, as in Unity.</summary>
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		/// <summary>Destroys at once (Unity waits for the end of the frame; nothing here depends on that).</summary>
		public static void Destroy(Object obj)
		{
			if ((object)obj == null) return;
			obj.destroyed = true;
			if (obj is GameObject game_object)
				foreach (Component component in game_object.components) component.destroyed = true;
		}

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }
	}

	/// <summary>Something attached to a GameObject.</summary>
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }
	}

	public class Behaviour : Component
	{
	}

	/// <summary>Base of game scripts. The player sends the Unity messages (OnEnable, Start, Update) with SendUnityMessage.</summary>
	public class MonoBehaviour : Behaviour
	{
		/// <summary>Calls the instance method of that name, whatever its access, if the script has one.</summary>
		internal void SendUnityMessage(string method_name)
		{
			GetType().GetMethod(method_name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(this, null);
		}
	}

	/// <summary>A named object holding a Transform and the components added to it.</summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this, name = name };
		}

		/// <summary>Creates the component, attaches it and keeps it.</summary>
		public T AddComponent<T>() where T : Component
		{
			T component = (T)System.Activator.CreateInstance(typeof(T), true);
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			return component;
		}
	}

	public class Transform : Component
	{
		public Vector3 position { get; set; }
	}
}
