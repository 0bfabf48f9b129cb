/// <summary>
/// An axis-aligned rectangle stored two ways: as size offsets relative to an anchor point, and as
/// absolute edges that SetPos derives from those offsets. Overlap reads only the absolute edges, so
/// SetPos or SetAbsolute must run after the offsets are set or changed. The edges are inclusive on
/// every side.
/// </summary>
public class CollisionRect
{
    public int left_size, right_size, top_size, bottom_size; // offsets from a set point to form a rectangle
    public int left_edge, right_edge, top_edge, bottom_edge;

    public CollisionRect(int left, int top, int right, int bottom)
    {
        left_size = left;
        right_size = right;
        top_size = top;
        bottom_size = bottom;
    }

    public CollisionRect()
    { }

    /// <summary>
    /// Copies only the offsets, so the copy's edges stay zero until SetPos is called on it.
    /// </summary>
    public CollisionRect(CollisionRect collision_rect)
    {
        left_size = collision_rect.left_size;
        right_size = collision_rect.right_size;
        top_size = collision_rect.top_size;
        bottom_size = collision_rect.bottom_size;
    }
    public void SetPos(int x, int y)
    {
        left_edge = x + left_size;
        right_edge = x + right_size;
        top_edge = y + top_size;
        bottom_edge = y + bottom_size;
    }

    /// <summary>
    /// Works backwards from SetPos: the edges are stored directly and the offsets are rebuilt
    /// relative to the top-left corner, so a later SetPos(left, top) gives back the same edges. For
    /// example, (10, 20, 30, 50) gives sizes 0, 0, 20, 30.
    /// </summary>
    public void SetAbsolute(int left, int top, int right, int bottom)
    {
        left_edge = left;
        right_edge = right;
        top_edge = top;
        bottom_edge = bottom;

        left_size = 0;
        top_size = 0;
        right_size = right_edge - left_edge;
        bottom_size = bottom_edge - top_edge;
    }

    /// <summary>
    /// Returns false as soon as one side lies wholly beyond the other rectangle, and edges that
    /// touch count as overlapping.
    /// </summary>
    public bool Overlap(CollisionRect rect)
    {
        if (left_edge > rect.right_edge)
        {
            return false;
        }

        if (right_edge < rect.left_edge)
        {
            return false;
        }

        if(top_edge > rect.bottom_edge)
        {
            return false;
        }

        if (bottom_edge < rect.top_edge)
        {
            return false;
        }

        return true;

    }

    public int GetX() => left_edge;
    public int GetY() => top_edge;
    public int GetWidth() => right_edge - left_edge;

    public int GetHeight() => bottom_edge - top_edge;

    public override string ToString()
    {
        return "Collision rect absolute positions: left: " + left_edge + ", right: " + right_edge + ", top: " + top_edge + ", bottom: " + bottom_edge;
    }
}
