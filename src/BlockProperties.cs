/// <summary>
/// Holds a table of property flags for each block type, indexed by the Type value. Every entry
/// starts as NONE until SetProperty or AddProperty fills it in, and the query methods test masks
/// against it.
/// </summary>
public class BlockProperties
{
    [System.Flags]
    public enum Property
    {
        NONE        = 0,
        SOLID       = 1,
        STANDABLE   = 2,
        INVISIBLE   = 4,
        EFFECT      = 8,
        SAFE        = 16,
        PLATFORM    = 32,
        WATER       = 64,
        SPRING      = 128,
        SLIPPERY    = 256,
        TRIGGER     = 512,
        DEATH       = 1024,
        FOREGROUND  = 2048,
        TOTAL       = 4096,
    }

    public enum Type
    {
        AIR = 0,
        SOLID,
        WATER,
        ICE,
        SPRING,
        DEATH,
        PLATFORM,
        WIND_UP_LEFT,
        WIND_UP_RIGHT,
        FOREGROUND,
        LAVA,
        PLATFORM_ICE,
        BUTTERFLY1,
        BUTTERFLY2,
        SPRING_NOANIM,
        SPRING_BOUNCE,
        WATER_FG,
        PLATFORM_WATER, //17
        SPRING_SOLID,
        SPRING_NOANIM_SOLID,
        SPRING_BOUNCE_SOLID,
        PLATFORM_FG,
        ANIMATE_ASYNC_FG,
        ANIMATE_3X,
        ANIMATE_3X_WATER,
        ANIMATE_FG, //25
        TWITCH_DEATH,
        BAT,
        SOLID_FG,
        /// <summary>
        /// Values 29 to 80 and 89 to 90 have no name but still get table slots, since the array
        /// length is TOTAL, which is 95.
        /// </summary>
        COLOUR_GREY = 81,
        COLOUR_BROWN,
        COLOUR_BLACK,
        COLOUR_RED,
        COLOUR_YELLOW,
        COLOUR_PURPLE,
        COLOUR_BLUE,
        COLOUR_GREEN,
        ANIMAL_BUNNY = 91,
        ANIMAL_FROG,
        ANIMAL_MONKEY,
        ANIMAL_KITTEN,
        TOTAL
    }

    Property[] properties;

    public BlockProperties()
    {
        properties = new Property[(int)Type.TOTAL];
    }

    public bool GetProperty(Type block_type, Property flags)
    {
        // All requested bits must be set. A SOLID-only block asked for SOLID|STANDABLE gives
        // false, and asking for NONE always gives true.
        return ((properties[(int)block_type] & flags) == flags);
    }

    public bool GetProperty(int block_type, Property flags)
    {
        // Integer indices are not range-checked, so anything outside 0 to 94 throws
        // IndexOutOfRangeException.
        return ((properties[block_type] & flags) == flags);
    }

    public bool HasProperty(Type block_type, Property flags)
    {
        // Any one requested bit is enough, so the same SOLID-only block gives true here. Asking
        // for NONE always gives false.
        return ((properties[(int)block_type] & flags) != 0);
    }

    public bool HasProperty(int block_type, Property flags)
    {
        return ((properties[block_type] & flags) != 0);
    }

    public bool IsSolid(Type block_type)
    {
        return ((properties[(int)block_type] & Property.SOLID) == Property.SOLID);
    }

    public void SetProperty(Type block_type, Property flags)
    {
        // Replaces every flag of the type, unlike AddProperty, which ORs new flags in.
        properties[(int)block_type] = flags;
    }

    public void AddProperty(Type block_type, Property flags)
    {
        properties[(int)block_type] |= flags;
    }

    public void AddProperty(int block_type, Property flags)
    {
        properties[block_type] |= flags;
    }

    public Property GetProperties(Type block_type)
    {
        return properties[(int)block_type];
    }
}
