using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Loads a batch of assets by address (the project path, e.g. "Assets/x.png") through
/// Addressables and calls back once every load in the batch has completed. Load queues, Start
/// begins the batch, Get reads an asset by its id. Reset drops the batch so the loader can be
/// reused; a late completion of a dropped load is released and ignored.
/// </summary>
public class AssetLoader
{
	public delegate void DoneCallback();

	private DoneCallback done_callback;
	private List<Action> queued = new List<Action>(); // Each starts one load
	private Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
	private List<Action> releases = new List<Action>(); // Each releases one completed handle
	private int batch = 0; // Bumped by Reset, so completions from a dropped batch are ignored
	private int pending = 0;
	private int started = 0;
	private int failed = 0;
	private bool ready = false;

	public AssetLoader(DoneCallback callback)
	{
		done_callback = callback;
	}

	public void Load<T>(string path, string id) where T : UnityEngine.Object
	{
		int load_batch = batch;
		queued.Add(() => {
			AsyncOperationHandle<T> handle = Addressables.LoadAssetAsync<T>(path);
			handle.Completed += (done) => Completed(done, id, load_batch);
		});
	}

	/// <summary>
	/// Begins every queued load. The callback fires when the last one completes (at once if
	/// nothing was queued).
	/// </summary>
	public void Start()
	{
		List<Action> starting = queued;
		queued = new List<Action>();
		ready = false;
		// Counted before any load starts, so a load that completes at once cannot end the batch
		// early.
		pending += starting.Count;
		started += starting.Count;
		Debug.Log("AssetLoader: loading " + starting.Count + " assets");
		foreach (Action start in starting)
		{
			start();
		}
		if (pending == 0)
		{
			Finish();
		}
	}

	private void Completed<T>(AsyncOperationHandle<T> handle, string id, int load_batch) where T : UnityEngine.Object
	{
		if (load_batch != batch)
		{
			Addressables.Release(handle);
			return;
		}
		releases.Add(() => Addressables.Release(handle));
		// A failed load has already been logged by the asset system; its id reads as null.
		if (handle.Status == AsyncOperationStatus.Succeeded)
			assets[id] = handle.Result;
		else
			failed++;
		pending--;
		if (pending == 0)
		{
			Finish();
		}
	}

	private void Finish()
	{
		ready = true;
		Debug.Log("AssetLoader: loaded " + (started - failed) + " assets" + (failed > 0 ? ", " + failed + " failed" : ""));
		started = 0;
		failed = 0;
		done_callback();
	}

	/// <summary>
	/// Returns the asset loaded under id, or null if it did not load. Texture requests hold a
	/// Texture2D.
	/// </summary>
	public T Get<T>(string id) where T : UnityEngine.Object
	{
		UnityEngine.Object asset;
		assets.TryGetValue(id, out asset);
		return asset as T;
	}

	public bool Ready()
	{
		return ready;
	}

	/// <summary>
	/// Drops queued and pending loads and releases everything loaded so far.
	/// </summary>
	public void Reset()
	{
		batch++;
		queued.Clear();
		pending = 0;
		started = 0;
		failed = 0;
		ready = false;
		foreach (Action release in releases)
		{
			release();
		}
		releases.Clear();
		assets.Clear();
	}

	public void Destroy()
	{
		Reset();
	}
}
