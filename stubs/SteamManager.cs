// Plain stand-in for Steamworks.NET's SteamManager script: there is no Steam client here, so it is
// never initialised.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized { get { return false; } }
}
