/*
 * Draws a filled coloured rectangle at x, y on the overlay layer, using a sprite scaled by
 * SetSize. As in Debug_Point, the public position reaches the sprite only during Update.
 */
using UnityEngine;

public class Debug_SquareFilled : IRenderable {

    private SpriteColoured sprite;
    
    public int x;
    public int y;
    
    public Debug_SquareFilled()
    {
        // The sprite starts at 1 by 1 until SetSize is called.
        sprite = new SpriteColoured(Main.global_assets.Get<Material>("player material"), 1, 1, false);
        sprite.SetLayer(Main.OVERLAY_LAYER);
    }

    public void Update(float deltaTime)
    {
        sprite.x = x;
        sprite.y = y;
    }
    
    public void SetSize(int width, int height)
    {
        sprite.SetSize(width, height);
    }

    public void SetColour(float r, float g, float b)
    {
        sprite.SetColour(r, g, b);
    }
    
    public void SetColour(int r, int g, int b)
    {
        sprite.SetColour(r, g, b);
    }

    public void Render()
    {
        sprite.Render();
    }

    public void Destroy()
    {
        sprite.Destroy();
    }

    public void Reset()
    {
        
    }
}
