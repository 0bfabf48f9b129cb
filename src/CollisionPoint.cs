/// <summary>
/// Holds a point at a fixed offset from an anchor position, which SetPos sets, and tests whether it
/// lies within a CollisionRect's absolute edges. The edges count as inside, so a point whose x
/// equals right_edge still overlaps.
/// </summary>
public class CollisionPoint
{
    public int x_offset, y_offset;
    public int x, y;
    public CollisionPoint(int x_offset, int y_offset)
    {
        this.x_offset = x_offset;
        this.y_offset = y_offset;
    }

    public void SetPos(int x, int y)
    {
        this.x = x + x_offset;
        this.y = y + y_offset;
    }
    public int GetX() => x;
    public int GetY() => y;

    public bool Overlap(CollisionRect rect)
    {
        if (x > rect.right_edge)
        {
            return false;
        }
        if (x < rect.left_edge)
        {
            return false;
        }
        if (y > rect.bottom_edge)
        {
            return false;
        }
        if (y < rect.top_edge)
        {
            return false;
        }

        return true;

    }
}
