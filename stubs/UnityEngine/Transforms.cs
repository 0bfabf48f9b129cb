// Plain stand-in for UnityEngine.Quaternion and UnityEngine.Matrix4x4 (only what src and the draw list need).
namespace UnityEngine
{
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		/// <summary>Rotation of <paramref name="angle"/> degrees about <paramref name="axis"/>.</summary>
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float length = (float)System.Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			double half = angle * System.Math.PI / 360.0;
			float s = length > 0 ? (float)System.Math.Sin(half) / length : 0;
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(half));
		}
	}

	/// <summary>Column-vector matrix with Unity's field names (mRowColumn). The default value is all zeros.</summary>
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			var m = new Matrix4x4();
			m.SetTRS(pos, q, s);
			return m;
		}

		/// <summary>Translation, rotation and scale; mutates this matrix.</summary>
		public void SetTRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			m00 = (1 - 2 * (y * y + z * z)) * s.x; m01 = 2 * (x * y - z * w) * s.y; m02 = 2 * (x * z + y * w) * s.z; m03 = pos.x;
			m10 = 2 * (x * y + z * w) * s.x; m11 = (1 - 2 * (x * x + z * z)) * s.y; m12 = 2 * (y * z - x * w) * s.z; m13 = pos.y;
			m20 = 2 * (x * z - y * w) * s.x; m21 = 2 * (y * z + x * w) * s.y; m22 = (1 - 2 * (x * x + y * y)) * s.z; m23 = pos.z;
			m30 = 0; m31 = 0; m32 = 0; m33 = 1;
		}
	}
}
