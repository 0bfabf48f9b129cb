/*
 * Draws a level as two full images, a background and a foreground, each a Bitmap on its own depth
 * layer. Set loads both textures and marks the level ready, and Render draws nothing until then.
 * Reset returns it to that state.
 */
using UnityEngine;

public class BitmapLevel {
    private BlockProperties block_properties;
  
    private Bitmap bitmap_bg;
    private Bitmap bitmap_fg;
    
    public Vector3 mesh_pos;
    
    private Material material;
    
    private bool ready = false;
    
    public BitmapLevel(Material material, BlockProperties block_properties)
    {
        this.material = material;
        this.block_properties = block_properties;

        mesh_pos = new Vector3(0, 0, 0);

        // Both bitmaps are built with Main.pixel_material and placed on fixed background and
        // foreground depths.
        bitmap_bg = new Bitmap(Main.pixel_material, null, false);
        bitmap_bg.mesh_pos.z = Main.BACKGROUND_LAYER;
        
        bitmap_fg = new Bitmap(Main.pixel_material, null, false);
        bitmap_fg.mesh_pos.z = Main.FOREGROUND_LAYER;
    }

    public void Destroy()
    {
        bitmap_bg.Destroy();
        bitmap_fg.Destroy();
    }

    
    public void Reset()
    {
        bitmap_bg.Reset();
        bitmap_fg.Reset();
        // Clearing ready after resetting the bitmaps stops Render from drawing them until Set is
        // called again.
        ready = false;
    }

    public void Set(Texture background, Texture foreground)
    {
        bitmap_bg.Set(background);
        bitmap_bg.SetPos(0, 0);

        // An image shorter than the screen height is placed at y -0.5 instead of 0.
        if (bitmap_bg.GetHeight() < Main.SCREEN_PX_HEIGHT) {
            bitmap_bg.SetPos(0, -0.5f);
        }
        
        bitmap_fg.Set(foreground);
        bitmap_fg.SetPos(0, 0);
        
        if (bitmap_fg.GetHeight() < Main.SCREEN_PX_HEIGHT) {
            bitmap_fg.SetPos(0, -0.5f);
        }

        ready = true;
    }

    public void Render()
    {
        if (!ready) {
            return;
        }
        // Background is drawn before foreground.
        bitmap_bg.Render();
        bitmap_fg.Render();
    }
}
