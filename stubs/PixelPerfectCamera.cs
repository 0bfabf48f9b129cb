// Plain stand-in for URP 2D's PixelPerfectCamera: it keeps its settings; there is no renderer to
// apply them.
namespace UnityEngine.Experimental.Rendering.Universal
{
	/// <summary>
	/// Starts at the 480 by 270 reference resolution the game's scene used.
	/// </summary>
	public class PixelPerfectCamera : MonoBehaviour
	{
		public int refResolutionX { get; set; } = 480;
		public int refResolutionY { get; set; } = 270;
		public bool upscaleRT { get; set; }
		public bool stretchFill { get; set; }
	}
}
