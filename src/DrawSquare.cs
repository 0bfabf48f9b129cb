/*
 * Draws a rectangle outline from four BitmapPx strips, one per edge. Position, size and thickness
 * are stored here, and any change goes through SetSize. SetSize ends with SetPos because the right
 * and bottom strips are placed from the size. In inside mode the strips cover the rectangle's
 * border pixels; in outside mode they surround it.
 */
using UnityEngine;

public class DrawSquare {
    
    public Vector2Int pos; 
    public Vector2Int size;
    
    private Color colour;

    private BitmapPx top;
    private BitmapPx bottom;
    private BitmapPx left;
    private BitmapPx right;

    private int thickness = 1;

    private bool outside = false;

    public DrawSquare(int x, int y, int width, int height, int thickness = 1, bool outside = false)
    {
        // The alignment chosen for each strip here goes with the anchor points SetPos gives it, so
        // both branches must change together.
        if (outside) {
            top = new BitmapPx(BitmapPx.Align.BOTTOMLEFT);
            left = new BitmapPx(BitmapPx.Align.TOPRIGHT);
            right = new BitmapPx(BitmapPx.Align.TOPLEFT);
            bottom = new BitmapPx(BitmapPx.Align.TOPLEFT);
        } else {
            top = new BitmapPx(BitmapPx.Align.TOPLEFT);
            left = new BitmapPx(BitmapPx.Align.TOPLEFT);
            right = new BitmapPx(BitmapPx.Align.TOPRIGHT);
            bottom = new BitmapPx(BitmapPx.Align.BOTTOMLEFT);
        }
        
        // outside, thickness and pos are set before SetSize, which reads all three.
        this.outside = outside;
        this.thickness = thickness;
        
        pos.x = x;
        pos.y = y;
        SetSize(width, height);
    }

    public void Destroy()
    {
        top.Destroy();
        bottom.Destroy();
        left.Destroy();
        right.Destroy();
    }

    public void SetPos(Vector2Int pos)
    {
        SetPos(pos.x, pos.y);
    }
    
    public void SetPos(int x, int y)
    {
        this.pos.x = x;
        this.pos.y = y;

        if (outside) {
            // Outside mode: top and bottom start thickness pixels left of pos, and right sits at
            // pos.x + size.x. With pos (10,10), size 16 and thickness 1, the top spans 18 pixels
            // from x 9.
            top.SetPos(pos.x - thickness, pos.y);
            left.SetPos(pos.x, pos.y);
            right.SetPos(pos.x + size.x, pos.y);
            bottom.SetPos(pos.x - thickness, pos.y + size.y);
        } else {
            // Inside mode, 16x16 at (10,10) with thickness 1: top at (10,10), left at (10,11),
            // right at (26,11), bottom at (10,26).
            top.SetPos(pos.x, pos.y);
            left.SetPos(pos.x, pos.y + thickness);
            right.SetPos(pos.x + size.x, pos.y + thickness);
            bottom.SetPos(pos.x, pos.y + size.y);
        }
    }

    public void SetSize(int width, int height)
    {
        size.x = width;
        size.y = height;
        
        if (outside) {
            top.SetSize(size.x + thickness * 2, thickness);
            left.SetSize(thickness, size.y);
            right.SetSize(thickness, size.y);
            bottom.SetSize(size.x + thickness * 2, thickness);
        } else {
            top.SetSize(size.x, thickness);
            // Side strips lose 2 * thickness so they fit between top and bottom without
            // overlapping the corners; a height of 16 with thickness 1 gives 14.
            left.SetSize(thickness, size.y - thickness * 2);
            right.SetSize(thickness, size.y - thickness * 2);
            bottom.SetSize(size.x, thickness);
        }
        
        // Re-placing the strips is needed because the right and bottom anchors depend on the new
        // size.
        SetPos(this.pos.x, this.pos.y);
    }

    public void SetThickness(int thickness)
    {
        this.thickness = thickness;
        SetSize(size.x, size.y);
    }

    public void SetLayer(float layer)
    {
        top.SetLayer(layer);
        left.SetLayer(layer);
        right.SetLayer(layer);
        bottom.SetLayer(layer);
    }

    public void SetColour(float r, float g, float b)
    {
        SetColour(new Color(r, g, b, 1));
    }   
    
    public void SetColour(Color col)
    {
        top.SetColour(col);
        left.SetColour(col);
        right.SetColour(col);
        bottom.SetColour(col);
    }

    public void Render()
    {
        top.Render();
        left.Render();
        right.Render();
        bottom.Render();
    }

    public int GetX()
    {
        return this.pos.x;
    }

    public int GetY()
    {
        return this.pos.y;
    }

    public int GetWidth()
    {
        return this.size.x;
    }

    public int GetHeight()
    {
        return this.size.y;
    }
}
