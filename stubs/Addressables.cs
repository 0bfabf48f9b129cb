// Plain stand-in for Unity's Addressables asset system: loads the file at the address (a path
// under the working directory) on the player's next frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus { None, Succeeded, Failed }

	/// <summary>
	/// The shared state of one load; handles are views of it.
	/// </summary>
	internal class AssetOperation
	{
		public string address;
		public object result;
		public AsyncOperationStatus status;
		/// <summary>
		/// The Completed handlers, and what calls them with the handle.
		/// </summary>
		public Delegate completed;
		public Action fire_completed;
	}

	/// <summary>
	/// Handle to one load. Completed fires on the frame the load finishes, or at once when
	/// subscribed after that.
	/// </summary>
	public struct AsyncOperationHandle<T>
	{
		internal AssetOperation op;

		internal AsyncOperationHandle(AssetOperation op) { this.op = op; }

		public T Result { get { return op != null && op.result is T t ? t : default(T); } }
		public AsyncOperationStatus Status { get { return op == null ? AsyncOperationStatus.None : op.status; } }

		public event Action<AsyncOperationHandle<T>> Completed
		{
			add
			{
				if (op.status != AsyncOperationStatus.None) value(this);
				else op.completed = Delegate.Combine(op.completed, value);
			}
			remove { op.completed = Delegate.Remove(op.completed, value); }
		}
	}
}

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		static readonly List<AssetOperation> pending = new List<AssetOperation>();

		/// <summary>
		/// Queues a load of the file at <paramref name="address"/>; it completes in the next
		/// CompletePending.
		/// </summary>
		public static AsyncOperationHandle<T> LoadAssetAsync<T>(string address)
		{
			var op = new AssetOperation { address = address };
			var handle = new AsyncOperationHandle<T>(op);
			op.fire_completed = () => ((Action<AsyncOperationHandle<T>>)op.completed)?.Invoke(handle);
			pending.Add(op);
			return handle;
		}

		/// <summary>
		/// Drops the handle; a load not yet done is cancelled and never completes.
		/// </summary>
		public static void Release<T>(AsyncOperationHandle<T> handle) { pending.Remove(handle.op); }

		/// <summary>
		/// Finishes every load queued before this call and runs their Completed handlers. The
		/// player calls it before each Update.
		/// </summary>
		internal static void CompletePending()
		{
			var ops = pending.ToArray();
			pending.Clear();
			foreach (var op in ops)
			{
				try
				{
					op.result = Read(op.address);
				}
				catch (Exception e)
				{
					Debug.LogError("Addressables: can't load " + op.address + ": " + e.Message);
				}
				op.status = op.result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
				op.fire_completed();
			}
		}

		/// <summary>
		/// The asset in the file, by extension: .txt TextAsset, .png Texture2D, .wav AudioClip,
		/// .mat Material.
		/// </summary>
		static Object Read(string address)
		{
			string name = Path.GetFileNameWithoutExtension(address);
			switch (Path.GetExtension(address).ToLowerInvariant())
			{
			case ".txt":
				return new TextAsset(File.ReadAllText(address)) { name = name };
			case ".png":
				var tex = new Texture2D(1, 1) { name = name, filterMode = FilterMode.Point };
				if (!tex.LoadImage(File.ReadAllBytes(address))) throw new InvalidDataException("not an image");
				return tex;
			case ".wav":
				if (!File.Exists(address)) throw new FileNotFoundException("no such file", address);
				return new AudioClip { name = name };
			case ".mat":
				return Material.Load(address);
			}
			throw new InvalidDataException("unknown asset type");
		}
	}
}
