/*
 * Outlines a CollisionRect with a one-pixel DrawSquare on the overlay layer, following the
 * rectangle each update. DebugDrawing.FollowSquare passes itself as owner so the square can remove
 * itself.
 */
using UnityEngine;

public class Debug_Square : IRenderable {

    private DrawSquare square;

    public int x;
    public int y;
    private CollisionRect follow;

    private DebugDrawing owner;

    public bool visible = true;

    public Debug_Square()
    {
        square = new DrawSquare(0, 0, 16, 16, 1, false);
        square.SetLayer(Main.OVERLAY_LAYER);
    }

    public Debug_Square(CollisionRect follow, DebugDrawing owner)
    {
        this.owner = owner;
        this.follow = follow;
        square = new DrawSquare(follow.GetX(), follow.GetY(), follow.GetWidth(), follow.GetHeight(), 1, false);
        square.SetLayer(Main.OVERLAY_LAYER);
    }

    public void Update(float deltaTime)
    {
        // Once follow is null, the square takes itself out of the owner's list and releases its
        // graphics.
        if (follow == null) {
            owner.Remove(this);
            return;
        }

        square.SetPos(follow.GetX(), follow.GetY());
        // Size is pushed only when it changed, since DrawSquare.SetSize rebuilds all four edges.
        if (follow.GetWidth() != square.GetWidth() ||
            follow.GetHeight() != square.GetHeight()) {
            square.SetSize(follow.GetWidth(), follow.GetHeight());
        }
    }
    
    public void SetSize(int width, int height)
    {
        square.SetSize(width, height);
    }

    public void SetColour(float r, float g, float b)
    {
        square.SetColour(r, g, b);
    }
    
    public void SetColour(int r, int g, int b)
    {
        // Bytes map to the 0 to 1 range: (255, 128, 0) becomes (1, about 0.502, 0).
        square.SetColour(r / 255f, g / 255f, b / 255f);
    }

    public void Set(CollisionRect rect)
    {
        x = rect.GetX();
        y = rect.GetY();
        // Stores the position only in x and y, and sizes the outline 1 larger each way, so 16x16
        // becomes 17x17. The next Update resets the size to the followed rect's if they differ.
        square.SetSize(rect.GetWidth() + 1, rect.GetHeight() + 1);
    }

    public void Render()
    {
        if (!visible || follow == null) {
            return;
        }
        square.Render();
    }

    public void Destroy()
    {
        square.Destroy();
    }

    public void Reset()
    {
        
    }
}
