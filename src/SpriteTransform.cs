using UnityEngine;

/// <summary>
/// Sprite that can be scaled about its position (x, y). The offset is scaled with the quad, so a
/// sprite offset to sit above (x, y) stretches and squashes from that point.
/// </summary>
public class SpriteTransform : Sprite
{
	Vector3 scale = new Vector3(1f, 1f, 1f);

	public SpriteTransform(Material material, int width, int height, bool centred = false) : base(material, width, height, centred, false) { }

	public void SetScale(float x, float y)
	{
		scale.x = x;
		scale.y = y;
	}

	public override void Render()
	{
		Graphics.DrawMesh(mesh, Matrix4x4.TRS(GetMeshPos(), Quaternion.identity, scale), material, 0);
	}
}
