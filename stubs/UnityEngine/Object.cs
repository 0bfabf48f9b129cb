// Plain stand-in for UnityEngine's object model: Object, Component, Behaviour, MonoBehaviour,
// GameObject, Transform.
namespace UnityEngine
{
	/// <summary>
	/// Base of engine objects.
	/// </summary>
	public class Object
	{
		public string name { get; set; }

		/// <summary>
		/// Does nothing: nothing here tells a destroyed object apart.
		/// </summary>
		public static void Destroy(Object obj) { }
	}

	/// <summary>
	/// Something attached to a GameObject.
	/// </summary>
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }
	}

	public class Behaviour : Component
	{
	}

	/// <summary>
	/// Base of game scripts. The player sends the Unity messages (OnEnable, Start, Update) with
	/// SendUnityMessage.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Calls the instance method of that name, whatever its access, if the script has one.
		/// </summary>
		internal void SendUnityMessage(string method_name)
		{
			GetType().GetMethod(method_name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(this, null);
		}
	}

	/// <summary>
	/// A named object holding a Transform and the components added to it.
	/// </summary>
	public sealed class GameObject : Object
	{
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this, name = name };
		}

		/// <summary>
		/// Creates the component and attaches it.
		/// </summary>
		public T AddComponent<T>() where T : Component
		{
			T component = (T)System.Activator.CreateInstance(typeof(T), true);
			component.gameObject = this;
			component.name = name;
			return component;
		}
	}

	public class Transform : Component
	{
		public Vector3 position { get; set; }
	}
}
