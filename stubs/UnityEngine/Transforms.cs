// Plain stand-in for UnityEngine.Quaternion and UnityEngine.Matrix4x4: only the members src calls,
// holding no values, since nothing reads a rotation or a draw call's transform.
namespace UnityEngine
{
	public struct Quaternion
	{
		public static Quaternion identity { get { return new Quaternion(); } }

		public static Quaternion AngleAxis(float angle, Vector3 axis) { return new Quaternion(); }
	}

	public struct Matrix4x4
	{
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { return new Matrix4x4(); }

		public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { }
	}
}
