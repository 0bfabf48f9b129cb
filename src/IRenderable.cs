/*
 * Contract for objects that are updated each frame, drawn, reset, destroyed and given an RGB
 * colour.
 */
using UnityEngine;

public interface IRenderable
{
	void Destroy();
	void Update(float deltaTime);
	void Render();
	void Reset();

	void SetColour(int r, int g, int b);

}
