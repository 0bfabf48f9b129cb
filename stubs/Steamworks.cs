// Plain stand-in for Steamworks.NET (compile-only: there is no Steam client here, and
// SteamManager.Initialized is false).
namespace Steamworks
{
	/// <summary>
	/// Registration of a Steam callback; nothing ever dispatches it here.
	/// </summary>
	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(); }
	}

	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return ""; }
	}
}
