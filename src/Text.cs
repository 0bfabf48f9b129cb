/*
 * Draws a string as a mesh of glyph quads from a bitmap Font, placed in screen pixels with the
 * origin at the top left, and keeps a CollisionRect that matches the laid-out text. SetText does
 * one of three things: it rebuilds the mesh at once, leaves the rebuild for the next tick of an
 * update-rate timer, or starts a fade that swaps the text at its midpoint. Update must run every
 * frame to drive these, the pulse and the visibility timeout. Do_SetText fills width and height,
 * which the bounding box, the background and SetPos clamping all read.
 */
using System;
using UnityEngine;

public class Text : IManagable
{
    public enum Align { LEFT, CENTER, RIGHT }
    public enum VAlign { TOP, CENTER, BOTTOM }

    private Align align = Align.LEFT;
    private VAlign valign = VAlign.TOP;
    private Mesh mesh;
    private int x = 0, y = 0;
    /// <summary>
    /// Starts at z -6; SetLayer changes it, and any background always sits at this z plus 0.1.
    /// </summary>
    protected Vector3 pos = new Vector3(0, 0, -6.0f);
    private Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
    private Material material;
    private Font font;
    private string text = "";
    private Color colour = new Color(1, 1, 1, 1);
    private Matrix4x4 matrix;
    private int wrap = 0;
    private int line_spacing = 1;
    /// <summary>
    /// The font's shared material. The material field is replaced by a copy on the first colour
    /// change, and Destroy frees only such a copy.
    /// </summary>
    private Material original_material;
    private Timer update_delay;
    /// <summary>
    /// Set by SetText when an update rate exists; the mesh is then rebuilt on the next expiry of
    /// update_delay.
    /// </summary>
    private bool to_update = false;
    // 0 = off, 1 = idle, 2 = out, 3 = in
    private Timer transition_delay;
    private Transition transition;
    private Timer pulse_delay;
    private Pulse pulse_state;
    /// <summary>
    /// Target colour for both the transition fade and the pulse fade.
    /// </summary>
    private Color fade_colour = Color.black;
    /// <summary>
    /// Unscaled pixel size of the last layout; GetWidth and GetHeight apply the scale.
    /// </summary>
    private int width;
    private int height;
    private bool disabled = false; // can't be updated by setText

    private Background9Slice background_rounded;
    private BitmapPx background;
    private BackgroundType background_type;
    private int bg_margin;

    /// <summary>
    /// Starts stopped, and SetText restarts it only when given a non-zero timeout.
    /// </summary>
    private Timer timeout;
    public bool visible = true;

    // collision stuff
    private bool within_screen = false;
    private CollisionRect bounding_box;

    // x, y any pixel measurement, can be negative, origin top left, update_rate in seconds
	public Text(Font font, int x = 0, int y = 0, float update_rate_seconds = 0.0f)
	{
        this.font = font;
        material = font.material;
        original_material = font.material;

        mesh = new Mesh();
        this.x = x; this.y = y;
        UpdateMatrix();
        colour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        bounding_box = new CollisionRect();

        // Without a positive rate, update_delay stays null and SetText rebuilds at once or through
        // a transition.
        if(update_rate_seconds > 0.0f)
        {
            update_delay = new Timer(update_rate_seconds, true);
        }

        timeout = new Timer(1.0f, false);
        timeout.Stop();
	}
    public void Destroy()
    {
        if (mesh != null)
        {
            MonoBehaviour.Destroy(mesh);
        }
        // Only a material copied by SetColour or SetAlpha belongs to this object; the font's own
        // material is left alone.
        if (material != original_material)
        {
            MonoBehaviour.Destroy(material);
        }
        if (background_rounded != null)
        {
            background_rounded.Destroy();
        }
        if (background != null)
        {
            background.Destroy();
        }
    }


    /// <summary>
    /// A margin of -1 picks a default for each type: 0 for ROUNDED and 2 for PLAIN. Each background
    /// object is created once and reused on later calls.
    /// </summary>
    public void SetBackground(BackgroundType type = BackgroundType.ROUNDED, int new_bg_margin = -1)
    {
        switch (type)
        {
            case BackgroundType.ROUNDED:
                if (background_rounded == null)
                {
                    background_rounded = new Background9Slice(false, "menu");
                }
                if(new_bg_margin == -1) new_bg_margin = 0;
                background_rounded.SetLayer(pos.z + 0.1f);
                break;

            case BackgroundType.PLAIN:
                if (background == null)
                {
                    background = new BitmapPx(BitmapPx.Align.TOPLEFT);
                }
                if (new_bg_margin == -1) new_bg_margin = 2;
                background.SetLayer(pos.z + 0.1f);
                background.SetColour(0f, 0f, 0f);
                break;
        }
        background_type = type;
        bg_margin = new_bg_margin;
        UpdateBackground();
    }

    /// <summary>
    /// Sizes the background to the bounding box grown by bg_margin on every side. For example, a 40
    /// by 10 text with margin 2 gives a 44 by 14 background at left_edge - 2, top_edge - 2. With
    /// NONE it does nothing.
    /// </summary>
    private void UpdateBackground()
    {
        switch (background_type)
        {
            case BackgroundType.ROUNDED:
                background_rounded.SetPosSize(bounding_box.left_edge - bg_margin, bounding_box.top_edge - bg_margin, GetWidth() + bg_margin * 2, GetHeight() + bg_margin * 2);
                break;

            case BackgroundType.PLAIN:
                background.SetPos(bounding_box.left_edge - bg_margin, bounding_box.top_edge - bg_margin);
                background.SetSize(GetWidth() + bg_margin * 2, GetHeight() + bg_margin * 2);
                break;
        }
    }

    /// <summary>
    /// Moves the background without resizing it, for when only the position has changed.
    /// </summary>
    private void UpdateBackgroundPos()
    {
        switch (background_type)
        {
            case BackgroundType.ROUNDED:
                background_rounded.SetPos(bounding_box.left_edge - bg_margin, bounding_box.top_edge - bg_margin);
                break;

            case BackgroundType.PLAIN:
                background.SetPos(bounding_box.left_edge - bg_margin, bounding_box.top_edge - bg_margin);
                break;
        }
    }

    public void Update(float deltaTime)
    {
        // update_delay is not null here, because to_update is only set when it exists.
        if(to_update)
        {
            update_delay.Update(deltaTime);

            if(update_delay.JustExpired())
            {
                Do_SetText();
            }
        }
        if(transition != Transition.OFF)
        {
            UpdateTransitionState(deltaTime);
        }

        if(pulse_state != Pulse.OFF)
        {
            UpdatePulseState(deltaTime);
        }

        // Hides the text when the timeout set by SetText runs out; the next SetText sets visible
        // back to true.
        timeout.Update(deltaTime);
        if(timeout.JustExpired())
        {
            visible = false;
        }
    }

    /// <summary>
    /// The transition timer restarts at the start of each phase, so GetPercentage runs from 0 to 1
    /// over each half. Colours are applied as temporary so that colour keeps the real target. The
    /// new text is laid out at the end of OUT, while it is fully faded.
    /// </summary>
    private void UpdateTransitionState(float deltaTime)
    {
        transition_delay.Update(deltaTime);
        switch(transition)
        {
            case Transition.OUT: // fade to colour
                SetColour(Color.Lerp(colour, fade_colour, transition_delay.GetPercentage()), true);
                if (transition_delay.JustExpired())
                {
                    Do_SetText();
                    transition_delay.Restart(0.0f);
                    transition = Transition.IN;
                }
                break;
            case Transition.IN:
                SetColour(Color.Lerp(fade_colour, colour, transition_delay.GetPercentage()), true);
                if (transition_delay.JustExpired())
                {
                    transition = Transition.IDLE;
                    SetColour(colour, true);
                }
                break;
        }
    }

    public void Render()
    {
        // While visible is false, nothing is drawn, the background included.
        if(!visible) return;

        Graphics.DrawMesh(mesh, matrix, material, 0);

        switch (background_type)
        {
            case BackgroundType.ROUNDED:
                background_rounded.Render();
                break;

            case BackgroundType.PLAIN:
                background.Render();
                break;
        }
    }

    /// <summary>
    /// Makes a fresh timer and sets the state to IDLE; the fade only starts on the next SetText
    /// that changes the text.
    /// </summary>
    public void SetTransition(float seconds = 0.5f) // -1 to turn off transition
    {
        if(seconds == -1)
        {
            transition = Transition.OFF;
        }
        else
        {
            transition_delay = new Timer(seconds, false);
            transition = Transition.IDLE;
        }
    }

    /// <summary>
    /// Makes a fresh timer; UpdatePulseState then moves through IDLE, OUT, IN and back to IDLE,
    /// each move waiting for the next expiry of pulse_delay.
    /// </summary>
    public void SetPulse(float seconds = 0.5f) // -1 to turn off
    {
        if(seconds == -1)
        {
            pulse_state = Pulse.OFF;
        }
        else
        {
            pulse_delay = new Timer(seconds, true);
            pulse_state = Pulse.IDLE;
        }
    }

    private void UpdatePulseState(float deltaTime)
    {
        pulse_delay.Update(deltaTime);
        switch(pulse_state)
        {
            case Pulse.OUT:
                SetColour(Color.Lerp(colour, fade_colour, pulse_delay.GetPercentage()), true);
                if (pulse_delay.JustExpired())
                {
                    SetColour(fade_colour, true);
                    pulse_state = Pulse.IN;
                }
                break;

            case Pulse.IN:
                SetColour(Color.Lerp(fade_colour, colour, pulse_delay.GetPercentage()), true);
                if (pulse_delay.JustExpired())
                {
                    SetColour(colour, true);
                    pulse_state = Pulse.IDLE;
                }
                break;

            case Pulse.IDLE:
                if(pulse_delay.JustExpired())
                {
                    pulse_state = Pulse.OUT;
                }
                break;
        }
    }

    /// <summary>
    /// Visibility and the timeout are applied even when the text is disabled or unchanged. The
    /// comparison uses the trimmed string, so a change in surrounding whitespace alone triggers no
    /// rebuild.
    /// </summary>
    public void SetText(string new_text, float timeout_time = 0)
    {
        visible = true;
        if(timeout_time != 0)
        {
            timeout.Restart(timeout_time);
        }

        if(disabled) { return; }

        if(new_text.Trim() == text) { return;}
        text = new_text.Trim();

        if(update_delay != null)
        {
            to_update = true;
        }
        else
        {
            if(transition != Transition.OFF)
            {
                transition_delay.Restart(0.0f);
                transition = Transition.OUT;
            }
            else
            {
                Do_SetText();
            }
        }
    }

    /// <summary>
    /// The arrays hold four vertices and six indices for every character. Characters that are
    /// skipped, such as a trailing space, newlines or blank rows, leave zeroed entries, which
    /// become degenerate triangles at the origin.
    /// </summary>
    private void Do_SetText()
    {
        to_update = false;
        Vector3[] verts = new Vector3[text.Length * 4];
        Vector2[] uvs = new Vector2[text.Length * 4];
        int[] polys = new int[text.Length * 6];

        int cur_x = 0, cur_y = 0;

        width = 0;
        height = 0;

        // Quick case: a single unwrapped row, one font height tall.
        if(wrap == 0 && text.IndexOf('\n') == -1)
        {
            AddRowOfQuads(0, 0, text.Length, text, verts, uvs, polys);
            cur_y = font.height;
        }
        else
        {

            // Check for wrapping, build quad
            int i=0;
            int start=0;
            int last_space = 0;
            int row_width = 0;


            // Greedy wrap: row_width adds up each glyph's advance. When it passes wrap, or a
            // newline is reached, the row is cut at the last space if that space lies after the
            // row start, otherwise at the current character.
            while (i < text.Length)
            {
                // work out if this char will cause the line to go over 'wrap'
                Font.Glyph glyph = font.GetGlyph(text[i]);
                row_width += glyph.px_width + font.spacing;
                if(text[i] == ' ' || text[i] == '\n')
                {
                    last_space = i;
                }
                // Example with wrap 20 and glyphs 5 px wide with spacing 1: in "ab cd", the 'c'
                // brings row_width to 24, so the row is cut at the space (i = 2) and "ab" is
                // emitted. The space is then skipped, row_width restarts at 6 for 'c', and "cd" is
                // left for the last row.
                if((wrap > 0 && row_width > wrap) || text[i] == '\n')
                {
                    // if last_space == start then don't go back to it
                    if(last_space > start)
                    {
                        i = last_space;
                    }
                    AddRowOfQuads(cur_y, start, i, text, verts, uvs, polys);

                    bool skipped = false;

                    if (text[i] == ' ')
                    {
                        i++;
                    }

                    // Each newline in a run moves down one font height plus line_spacing, so blank
                    // lines still take up height; a plain wrap adds only the font height.
                    while (text[i] == '\n')
                    {
                        cur_y += font.height + line_spacing;
                        skipped = true;
                        i++;
                        if (i >= text.Length) break;
                    }

                    if (!skipped)
                        cur_y += font.height;
                    
                    start = i;
                    last_space = i;
                    // The increment below steps past the new row's first glyph, so its width is
                    // counted here.
                    row_width = i < text.Length ? font.GetGlyph(text[i]).px_width + font.spacing : 0;
                }

                i++;

            }
            // Emits whatever follows the last break.
            AddRowOfQuads(cur_y, start, i, text, verts, uvs, polys);
            cur_y += font.height;
        }

        // The final height comes from cur_y, not from the per-row additions in AddRowOfQuads.
        height = cur_y;

        // Moves every vertex up by the full height for BOTTOM or by half for CENTER, in world
        // units of 16 px, since mesh y grows upward. For example, a height of 32 with CENTER moves
        // the text up by 1 unit.
        if (valign != VAlign.TOP)
        {
            float height_adj = height;
            if(valign == VAlign.CENTER)
            {
                height_adj /= 2;
            }
            float y_adj = height_adj / 16;
            for (int i = 0; i < verts.Length; i++)
            {
                verts[i].y += y_adj;
            }
        }

        // The box offsets follow the mesh alignment; with CENTER, a width of 41 gives -20 and 20
        // after integer division.
        switch(align)
        {
            case Align.LEFT:
                bounding_box.left_size = 0;
                bounding_box.right_size = width;
                break;
            case Align.CENTER:
                bounding_box.left_size = -(width / 2);
                bounding_box.right_size = width / 2;
                break;
            case Align.RIGHT:
                bounding_box.left_size = -width;
                bounding_box.right_size = 0;
                break;
        }

        switch (valign)
        {
            case VAlign.TOP:
                bounding_box.top_size = 0;
                bounding_box.bottom_size = height;
                break;
            case VAlign.CENTER:
                bounding_box.top_size = -height / 2;
                bounding_box.bottom_size = height/2;
                break;
            case VAlign.BOTTOM:
                bounding_box.top_size = -height;
                bounding_box.bottom_size = 0;
                break;
        }
        // Uses the unscaled width and height, so the box does not reflect SetScale.
        bounding_box.SetPos(x, y);

        // finalise mesh
        FinaliseMesh(verts, uvs, polys);

        UpdateBackground();
    }

    

    /// <summary>
    /// Lays out text[start..end) as one row at pixel row y, writing each character's quad at slot i
    /// so the slots match character positions. A row made only of spaces or newlines produces
    /// nothing, and one trailing space is dropped. length is the row's pixel width without the
    /// final spacing, and it sets start_x for alignment: with CENTER, a row 30 px long starts at
    /// -15.
    /// </summary>
    private void AddRowOfQuads(int y, int start, int end, string text, 
        Vector3[] verts, Vector2[] uvs, int[] polys)
    {
        bool is_empty = true;
        for(int i=start; i<end; i++)
        {
            if(text[i] != ' ' && text[i] != '\n')
            {
                is_empty = false;
            }
        }
        if(is_empty) { return;}

        if (text[end - 1] == ' ')
        {
            end--;
        }
        int length = 0;
        for(int i=start; i<end; i++)
        {
            length += font.GetGlyph(text[i]).px_width + font.spacing;
        }
        length -= font.spacing;
        int start_x = 0;
        if(align == Align.CENTER || align == Align.RIGHT)
        {
            if(align == Align.CENTER)
            {
                start_x = -(length/2);
            }
            if(align == Align.RIGHT)
            {
                start_x = -length;
            }
        }
        

        for (int i = start; i < end; i++)
        {
            Font.Glyph glyph = font.GetGlyph(text[i]);
            // Vertex 0 is bottom-left, 1 bottom-right, 2 top-left and 3 top-right. Mesh y is the
            // negated pixel row, so later rows go downward.
            int n = i * 4;
            int n6 = i * 6;
            float x0 = start_x / 16.0f;
            float x1 = x0 + glyph.px_width / 16.0f;
            float y0 = -y / 16.0f;
            float y1 = y0 + font.height / 16.0f;
            verts[n].x = x0;
            verts[n].y = y0;
            verts[n + 1].x = x1;
            verts[n + 1].y = y0;
            verts[n + 2].x = x0;
            verts[n + 2].y = y1;
            verts[n + 3].x = x1;
            verts[n + 3].y = y1;
            uvs[n].x = glyph.uvs[0].x;
            uvs[n].y = glyph.uvs[0].y;
            uvs[n + 1].x = glyph.uvs[1].x;
            uvs[n + 1].y = glyph.uvs[1].y;
            uvs[n + 2].x = glyph.uvs[2].x;
            uvs[n + 2].y = glyph.uvs[2].y;
            uvs[n + 3].x = glyph.uvs[3].x;
            uvs[n + 3].y = glyph.uvs[3].y;
            polys[n6] = n;
            polys[n6 + 1] = n + 2;
            polys[n6 + 2] = n + 1;
            polys[n6 + 3] = n + 1;
            polys[n6 + 4] = n + 2;
            polys[n6 + 5] = n + 3;
            start_x += glyph.px_width + font.spacing;
        }
        if(length > width) width = length;
        height += font.height;
    }

    /// <summary>
    /// Clears first so the new vertex array can differ in size from the old triangle indices.
    /// </summary>
    private void FinaliseMesh(Vector3[] verts, Vector2[] uvs, int[] polys)
    {
        mesh.Clear();
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.triangles = polys;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
    }


    public void SetColour(float r, float g, float b, bool temporary = false)
    {
        SetColour(new Color(r, g, b, this.colour.a), temporary);
    }
    public void SetColour(int r, int g, int b, bool temporary = false)
    {
        // Divides by 255, so an input of 255 maps to 1.0.
        SetColour(new Color((r/255f), (g/255f), (b/255f), this.colour.a), temporary);
    }
    /// <summary>
    /// The first call copies the shared font material, so later changes affect only this text. A
    /// temporary colour leaves the stored colour alone, so fades can return to it.
    /// </summary>
    public void SetColour(Color col, bool temporary = false)
    {
        if(material == original_material)
        {
            material = new Material(original_material);
        }
        material.SetColor("_BaseColor", col);
        if(!temporary)
        {
            colour = col;
        }
    }
    /// <summary>
    /// Stores the alpha in colour, so later SetColour calls keep it.
    /// </summary>
    public void SetAlpha(float a)
    {
        if(material == original_material)
        {
            material = new Material(original_material);
        }
        colour.a = a;
        material.SetColor("_BaseColor", colour);
    }
    public void SetWrap(int w)
    {
        wrap = w;
    }
    public void SetAlign(Align a, VAlign va = VAlign.TOP)
    {
        align = a;
        valign = va;
    }
    /// <summary>
    /// With within_screen on, the anchor moves so that each overflowing edge lands on the screen
    /// border. For example, a box with left_size -50 placed at x 20 would start at -30, so x
    /// becomes 50. The right and bottom checks run after left and top, so they win when the box is
    /// larger than the screen.
    /// </summary>
    public void SetPos(int x, int y)
    {
        bounding_box.SetPos(x, y);
        if (within_screen)
        {
            Debug.Log("Text collision box: " + bounding_box);
            if (bounding_box.left_edge < 0)
            {
                x = 0 - bounding_box.left_size;
            }
            if(bounding_box.right_edge > Main.SCREEN_PX_WIDTH)
            {
                x = Main.SCREEN_PX_WIDTH - bounding_box.right_size;
            }
            if(bounding_box.top_edge < 0)
            {
                y = 0 - bounding_box.top_size;
            }
            if (bounding_box.bottom_edge > Main.SCREEN_PX_HEIGHT)
            {
                y = Main.SCREEN_PX_HEIGHT - bounding_box.bottom_size;
            }
            bounding_box.SetPos(x, y);
        }
        this.x = x; this.y = y;
        UpdateMatrix();
        UpdateBackgroundPos();
    }
    public void SetPos(Vector2Int new_pos)
    {
        SetPos(new_pos.x, new_pos.y);
    }
    public void SetScale(float scale)
    {
        this.scale.x = scale;
        this.scale.y = scale;
        UpdateMatrix();
        UpdateBackground();
    }
    /// <summary>
    /// Converts the pixel position to world units of 16 px and flips y so that pixel 0 is the top
    /// of the screen. Subtracting the scaled font height puts the top of the first row at y.
    /// </summary>
    private void UpdateMatrix()
    {
        pos.x = x / 16.0f;
        pos.y = ((Main.SCREEN_PX_HEIGHT - y) - (font.height * scale.y))/ 16.0f;
        matrix.SetTRS(pos, Quaternion.identity, scale);
    }
    /// <summary>
    /// The background follows the text at z plus 0.1.
    /// </summary>
    public void SetLayer(float z)
    {
        pos.z = z;
        UpdateMatrix();

        switch (background_type)
        {
            case BackgroundType.ROUNDED:
                background_rounded.SetLayer(pos.z + 0.1f);
                break;

            case BackgroundType.PLAIN:
                background.SetLayer(pos.z + 0.1f);
                break;
        }
    }
    public void SetLineSpacing(int line_spacing)
    {
        this.line_spacing = line_spacing;
    }
    public void WithinScreen(bool b)
    {
        within_screen = b;
    }

    /// <summary>
    /// The scaled size, truncated to whole pixels.
    /// </summary>
    public int GetWidth()
    {
        return (int)(width * scale.x);
    }
    public int GetHeight()
    {
        return (int)(height * scale.y);
    }
    public int GetX()
    {
        return x;
    }
    public int GetY()
    {
        return y;
    }

    /// <summary>
    /// While disabled, SetText only changes visibility and the timeout.
    /// </summary>
    public void Disable(bool b = true)
    {
        disabled = b;
    }

    /// <summary>
    /// Only hides the text; the text, mesh and timers are kept.
    /// </summary>
    public void Reset()
    {
        visible = false;
    }

    public enum BackgroundType { NONE, ROUNDED, PLAIN}

    enum Transition { OFF, IDLE, OUT, IN }
    enum Pulse { OFF, IDLE, OUT, IN }
}
