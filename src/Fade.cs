/*
 * Fades a full-screen black overlay in or out over a fixed time and can call back when the fade
 * ends. In and Out restart the timer and replace any pending callback. Update advances the timer
 * and sets the overlay alpha, and Render draws the overlay during a fade and keeps it up after a
 * fade out.
 */
using UnityEngine;

public class Fade {
    
    public delegate void Finished();  
    
    private Timer timer;
    private Finished finished;
    private Bitmap overlay;

    private bool fade_out;
    
    public Fade(float seconds)
    {
        timer = new Timer(seconds, false);
        timer.Stop();
        overlay = new Bitmap(Main.fade_material, null, true);
        overlay.SetSize(Main.SCREEN_PX_WIDTH, Main.SCREEN_PX_HEIGHT);
        overlay.SetLayer(Main.OVERLAY_LAYER);
        overlay.SetColour(0, 0, 0);
    }

    public void Update(float deltaTime)
    {
        // When the timer reports it just expired, the callback runs and the update below still
        // runs. Otherwise a stopped timer leaves the alpha as it is.
        if (timer.JustExpired()) {
            if (finished != null) {
                finished();
            }
        } else if (!timer.Running()) {
            return;
        }

        timer.Update(deltaTime);
        
        if (fade_out) {
            // A fade out raises alpha with the timer's percentage and a fade in lowers it, so
            // halfway through both give 0.5.
            overlay.SetAlpha(timer.GetPercentage());
        } else {
            overlay.SetAlpha(1 - timer.GetPercentage());
        }
    }

    public void Render()
    {
        if (timer.Running() || fade_out) {
            overlay.Render();
        }
    }

    public void In(Finished callback = null)
    {
        this.fade_out = false;
        timer.Restart();
        this.finished = callback;
        Debug.Log("Fade in reqestted");
    }

    public void Out(Finished callback = null)
    {
        this.fade_out = true;
        timer.Restart();
        this.finished = callback;
    }

    /// <summary>
    /// Covers the screen at once with full alpha, a reset timer and fade_out set, so Render keeps
    /// drawing.
    /// </summary>
    public void Black()
    {
        overlay.SetAlpha(1);
        timer.Reset();
        fade_out = true;
    }

    public void Reset()
    {
        timer.Reset();
        fade_out = false;
    }
}
