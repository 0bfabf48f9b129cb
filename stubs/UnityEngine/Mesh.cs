// Plain stand-in for UnityEngine.Mesh and UnityEngine.Graphics. No renderer: DrawMesh keeps the
// meshes of the frame's draw calls and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Vertex, UV and triangle arrays; setters and getters copy, as in Unity.
	/// </summary>
	public sealed class Mesh : Object
	{
		Vector3[] vertices_data = new Vector3[0];
		Vector2[] uv_data = new Vector2[0];
		int[] triangles_data = new int[0];

		public Vector3[] vertices { get { return (Vector3[])vertices_data.Clone(); } set { vertices_data = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uv_data.Clone(); } set { uv_data = (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])triangles_data.Clone(); } set { triangles_data = (int[])value.Clone(); } }

		public void Clear()
		{
			vertices_data = new Vector3[0];
			uv_data = new Vector2[0];
			triangles_data = new int[0];
		}

		// Normals, bounds and vertex order only matter to a renderer.
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }
		public void Optimize() { }
	}

	public static class Graphics
	{
		/// <summary>
		/// One DrawMesh call: only the mesh is kept.
		/// </summary>
		internal struct DrawCall
		{
			public Mesh mesh;
		}

		/// <summary>
		/// The draw calls of the current frame; the player clears it before each Update.
		/// </summary>
		internal static readonly List<DrawCall> frame_draws = new List<DrawCall>();

		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
		{
			frame_draws.Add(new DrawCall { mesh = mesh });
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
			frame_draws.Add(new DrawCall { mesh = mesh });
		}
	}
}
