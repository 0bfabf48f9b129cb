/*
 * Keeps a list of debug visuals and updates and draws them only while Main.debug_mode is on.
 * Factory methods add new visuals to the list. The removal methods, Reset and Destroy take them
 * out and release each one's graphics. FollowSquare hands back a list index that SetColour uses to
 * find the square again.
 */
using System.Collections.Generic;

public class DebugDrawing {

    protected List<IRenderable> managed; // debug utilities

    public DebugDrawing()
    {
        managed = new List<IRenderable>();
    }

    public void Update(float deltaTime)
    {
        if (!Main.debug_mode) {
            return;
        }
        
        for (int i = 0; i < managed.Count; i++) {
            managed[i].Update(deltaTime);
        }
    }

    public void Render()
    {
        if (!Main.debug_mode) {
            return;
        }
        
        for (int i = 0; i < managed.Count; i++) {
            managed[i].Render();
        }
    }

    public void SetColour(int ID, int r, int g, int b)
    {
        if (!Main.debug_mode) {
            return;
        }
        // ID is a position in managed, as returned by FollowSquare. Removing an earlier entry
        // shifts later ones down, so stored IDs then point at a different item.
        managed[ID].SetColour(r, g, b);
    }

    public Debug_Point CreatePoint()
    {
        // Unlike FollowSquare, this adds the point whether or not debug mode is on.
        Debug_Point point = new Debug_Point();
        managed.Add(point);
        return point;
    }

    public int FollowSquare(CollisionRect follow)
    {
        if (!Main.debug_mode) {
            return 0;
        }

        // Count is recorded before adding, so the returned index is where the square lands. With
        // debug mode off, nothing is created and 0 is returned.
        int index = managed.Count;
        Debug_Square square = new Debug_Square(follow, this);
        managed.Add(square);
        return index;
    }

    public Debug_SquareFilled CreateSquareFilled()
    {
        Debug_SquareFilled square = new Debug_SquareFilled();
        managed.Add(square);
        return square;
    }

    /* ------- remove --------- */

    public void Remove(IRenderable item)
    {
        managed.Remove(item);
        item.Destroy();
    }

    public void Destroy(Debug_Point element)
    {
        // The cast picks the IRenderable overload; without it this call would resolve to itself
        // and recurse.
        Destroy((IRenderable)element);
    }
    
    public void Destroy(Debug_Square element)
    {
        Destroy((IRenderable)element);
    }
    
    public void Destroy(Debug_SquareFilled element)
    {
        Destroy((IRenderable)element);
    }

    public void Destroy(IRenderable element)
    {
        managed.Remove(element);
        element.Destroy();
    }
    
    /* --------- other  ---------- */

    public void Reset()
    {
        foreach (IRenderable element in managed) {
            element.Destroy();
        }
        managed.Clear();
    }

    public void Destroy()
    {
        foreach (IRenderable element in managed) {
            element.Destroy();
        }
        managed.Clear();
    }
}
