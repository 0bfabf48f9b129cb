/*
 * Shows a one-pixel coloured sprite at x, y on the overlay layer. Position is copied into the
 * sprite only in Update, so a value from Set or the fields appears after the next update.
 */
using UnityEngine;

public class Debug_Point : IRenderable {

    private SpriteColoured sprite;

    public int x;
    public int y;

    public Debug_Point()
    {
        sprite = new SpriteColoured(Main.global_assets.Get<Material>("player material"), 1, 1, false);
        sprite.SetLayer(Main.OVERLAY_LAYER);
    }

    public void Update(float deltaTime)
    {
        sprite.x = x;
        sprite.y = y;
    }

    public void SetColour(float r, float g, float b)
    {
        sprite.SetColour(r, g, b);
    }
    
    public void SetColour(int r, int g, int b)
    {
        sprite.SetColour(r, g, b);
    }

    public void Set(CollisionPoint point)
    {
        x = point.GetX();
        y = point.GetY();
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
