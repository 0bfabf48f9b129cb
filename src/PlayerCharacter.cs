/*
 * Simulates and draws one player-controlled character. Each frame Update reads the assigned
 * PlayerController, applies the movement rules of the current mode (ground, air, water or
 * floating) and integrates velocity into a float position. It then copies that position into an
 * integer sprite position, resolves tile and screen collisions, and picks animation frames.
 * LevelCollision snaps the sprite and writes the result back into pos, so the two must be kept in
 * step. Every mode change goes through SetMoveMode, which blocks some transitions and triggers
 * splash, dust and combo resets, while outside code reacts to stomps, deaths, springs and pushes
 * through the public methods. A controller must be assigned before Update runs, since input is
 * read without null checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerCharacter {

	/// <summary>
	/// Shared effect assets; the constructor reads the texture, size and named animations of the
	/// first four, so they must be set before any character is built.
	/// </summary>
	public static SpriteAssets spawn_puff_assets;
	public static SpriteAssets confetti_assets;
	public static SpriteAssets gib_assets;
	public static SpriteAssets crown_assets;
	public static SpriteAssets splash_assets;

	/// <summary>
	/// Textures per animal; the constructor sizes the animation data from one of them.
	/// </summary>
	public static Texture[] animal_textures = new Texture[4];
	/// <summary>
	/// When set, replaces the clip for the "spring" sound in Sound.
	/// </summary>
	public static AudioClip spring_sound_custom = null;

    public static Texture offscreen_caret;

	/// <summary>
	/// Movement tuning. Velocities are in pixels per second and accelerations in pixels per second
	/// squared, because Update adds vel*deltaTime to a pixel position. Positive y points down, so
	/// gravity is positive and jumps subtract.
	/// </summary>
	private static float air_walk_speed = 400.0f;
	private static float max_air_walk_speed = 70.0f; 
	private static float walk_speed = 1000.0f;
	private static float max_walk_speed = 90.0f;
	/// <summary>
	/// Ground speed above which releasing a direction throws up a dust puff: 90*0.9 = 81.
	/// </summary>
	private static float dust_threshold = max_walk_speed*0.9f;
	private static float max_velocity = 300.0f;
	private static float ground_friction = 200.0f;
	/// <summary>
	/// Replaces ground_friction on SLIPPERY blocks, so the character keeps sliding almost undamped.
	/// </summary>
	private static float ice_friction = 0.1f;
	private static float gravity = 300.0f;
	/// <summary>
	/// Negative, so in water the character is pushed upward, against normal gravity.
	/// </summary>
	private static float water_gravity = -50.0f;
	/// <summary>
	/// Downward speed set on entering water; with water gravity of -50 it decays to zero after one
	/// second, after which the character starts to rise.
	/// </summary>
	private static float plunge_force = 50.0f;
	private static float jump_strength = 180.0f;
	/// <summary>
	/// Added to vel.y once per frame, not scaled by deltaTime, while rising with jump released,
	/// which cuts the jump short.
	/// </summary>
	private static float jump_falloff = 10.0f;
	private static float spring_force = 250.0f;
	/// <summary>
	/// Upward bounce after a stomp when jump is not held.
	/// </summary>
	private static float kill_bounce_strength = -75.0f;

	public static int width = 21;
	public static int height = 19;

    /// <summary>
    /// GROUND and AIR are normal platforming, and WATER applies buoyancy. FLOATING keeps the
    /// vertical position fixed after rising out of water, until a jump or until the centre is no
    /// longer in water.
    /// </summary>
    public enum Movement {
        GROUND,AIR,WATER,FLOATING
    }
	protected Movement move_mode = Movement.AIR;

	/// <summary>
	/// The sprite is drawn shifted by these offsets, so pos marks the bottom-centre pixel of the
	/// 21x19 frame: column 10, row 18.
	/// </summary>
	public static int offset_x = 10;
	public static int offset_y = height-1;

	public enum AnimalType {
		BUNNY,FROG,MONKEY,KITTEN
	}

	private enum AnimState {
		NONE,IDLE,WALK,JUMP,WATER
	}

    /// <summary>
    /// When set, Render draws the sprite only on every second call.
    /// </summary>
    public bool flicker;
    /// <summary>
    /// last_x_vel holds the horizontal velocity from the previous ground frame and is used to
    /// detect a sign change, so a coasting character stops instead of sliding back.
    /// </summary>
    private float current_friction;
    private float last_x_vel;

	/// <summary>
	/// Jump buffer, restarted on every jump press and checked on the ground, so a press shortly
	/// before landing can still jump.
	/// </summary>
	protected Timer time_since_jump_pressed;

	/// <summary>
	/// True from a jump until the character starts falling; while it is set, releasing jump adds
	/// jump_falloff.
	/// </summary>
	private bool jumping;

	public PlayerController player_controller;

	public SpritePaletted sprite;
	private Animator animator;
	private Animator crown_animator;
	private Anims anims;

	/// <summary>
	/// pos is the exact float location and sprite.x/y hold its truncated copy; collision code snaps
	/// the copy and writes it back into pos.
	/// </summary>
	protected Vector2 vel;
	protected Vector2 pos;
	/// <summary>
	/// Location at the start of the current Update, before any movement.
	/// </summary>
	public    Vector2 old_pos;

	private static int half_height;

	private AnimState anim_state;

	private TileUVs[] jump_anim;

	/// <summary>
	/// Band of vel.y around zero in which the middle jump frame is shown; the water band is
	/// narrower.
	/// </summary>
	private static float jump_anim_threshold = 0.75f;
	private static float jump_anim_threshold_water = 0.25f;

	/// <summary>
	/// Start offsets and base velocities for the four gibs, matched by index with the gibs array;
	/// negative y throws them upward.
	/// </summary>
	private Vector2Int[] gib_offset = new Vector2Int[]{
		new Vector2Int(-4,-4),
		new Vector2Int(+4,-4),
		new Vector2Int(-4,+4),
		new Vector2Int(+4,+4)
	};
	private Vector2[] gib_velocity = new Vector2[]{
		new Vector2(-50,-100),
		new Vector2(+50,-100),
		new Vector2(-50,-50),
		new Vector2(+50,-50)
	};
	/// <summary>
	/// Each gib velocity component gets a random extra between -30 and +30.
	/// </summary>
	private float gib_vel_variance = 30;
	private float time_since_last_moved;

	/// <summary>
	/// Body box for tile collision. prev_collision_rect holds where the box was at the end of the
	/// last Update, so LevelCollision can test each axis on its own.
	/// </summary>
	public CollisionRect collision_rect;
	public CollisionRect prev_collision_rect;
	/// <summary>
	/// Small box under the feet, moved to the sprite position each frame.
	/// </summary>
	public CollisionRect kill_box;
	/// <summary>
	/// bottom_flags is filled in by TileCollide, and ground_flags by UpdateGroundFlags from the two
	/// foot corners.
	/// </summary>
	protected BlockProperties.Property bottom_flags;
	protected BlockProperties.Property ground_flags;
	private BlockProperties.Type bottom_left_block;
	private BlockProperties.Type bottom_right_block;
	/// <summary>
	/// Tile row of the sprite at the end of the previous Update; comparing it with the current row
	/// tells when the character has just crossed into a lower row.
	/// </summary>
	protected int previous_tile_height;
	/// <summary>
	/// Probe points relative to the sprite position: three sit one pixel below the feet (centre and
	/// each box side), and one sits seven pixels above the feet for the body centre.
	/// </summary>
	protected CollisionPoint ground_check_point;
	protected BlockProperties.Type ground_block;
	protected CollisionPoint center_check_point;
	private BlockProperties.Type center_block;
	protected CollisionPoint left_ground_check_point;
	protected BlockProperties.Type left_ground_block;
	protected CollisionPoint right_ground_check_point;
	protected BlockProperties.Type right_ground_block;
	/// <summary>
	/// Set while dropping through a platform, so TileCollide ignores platforms until the sprite
	/// reaches a lower tile row.
	/// </summary>
	protected bool drop_through_platform;

	/// <summary>
	/// Toggled by Render while flicker is set.
	/// </summary>
	public bool flicker_on; 

	public int index;
	public bool active;

    /// <summary>
    /// Set by SetPalette and SetAnimal, and cleared on landing.
    /// </summary>
    public bool changed_appearance;

	private ParticleOneShot spawn_puff;
	private Material spawn_mat;

	private Sprite caret;
	private Material caret_mat;
	
	private ParticleOneShot confetti;
	private Material confetti_mat;

	private ParticleOneShot splash;
	private Material splash_mat;

	private Text stack_stomp_text;
	private Sprite stack_stomp_bg;
	private Material stack_stomp_mat;
    
    private Text combo_text;
    private Sprite combo_bg;
    private Material combo_mat;

	private ParticlePhysics[] gibs;
	private Material gib_mat;

	private Material crown_mat;
	private Sprite crown;
	private bool show_crown;

	public AnimalType animal;
	public int colour;

	public bool hide;

	private AudioSource audio_source;

	private GameObject game_object;

    private static float pitch_min = 0.9f;
    private static float pitch_max = 1.1f;

    /// <summary>
    /// Number of stomps since the character last landed or left water.
    /// </summary>
    public int combo_counter;

    /// <summary>
    /// While set, Update only advances active gibs and returns.
    /// </summary>
    private bool disable;

    /// <summary>
    /// Handles from the debug drawer; LevelCollision recolours the main box every frame.
    /// </summary>
    private int draw_collision_rect;
    private int draw_prev_collision_rect;

	/// <summary>
	/// Builds the sprite, crown, probes and effect objects, giving each effect its own copy of mat
	/// so SetPalette can recolour it per character. It needs the static asset fields,
	/// offscreen_caret, and Main's fonts, asset store and debug drawer to exist. SetAnim(IDLE)
	/// starts the idle loop because anim_state begins as NONE.
	/// </summary>
	public PlayerCharacter(Material mat, TextAsset anim_data, int animal_type = 0, int colour = 0) {

        Texture tex = animal_textures[(int) animal];

		sprite = new SpritePaletted(mat,width,height);

        pos = new Vector2(240.0f,136.0f);

		sprite.SetLayer(Main.SPRITES_LAYER);

		sprite.Offset(-offset_x, -offset_y);

		crown_mat = new Material(mat);
		crown = new Sprite(crown_mat,width,height);
		crown.SetLayer(-1.1f);
		crown.Offset(-offset_x, -offset_y);
		crown_mat.SetTexture("_MainTex", crown_assets.tex);
		crown_animator = new Animator(crown,crown_assets.anims);
	   
		// The ground probes' x offsets of -6 and 5 match this box's horizontal arguments, so they
		// sit under its corners.
		collision_rect = new CollisionRect(-6,-14,5,0);
		prev_collision_rect = new CollisionRect(collision_rect);

		center_check_point = new CollisionPoint(0,-7);
		ground_check_point = new CollisionPoint(0,1);

		left_ground_check_point  = new CollisionPoint(-6,1);
		right_ground_check_point = new CollisionPoint(5 ,1);

		kill_box = new CollisionRect(-2,0,2,4);

		SettingsDatabase database = new SettingsDatabase(anim_data);
		anims = new Anims(tex.width, tex.height, database);

		jump_anim = anims.GetAnim("jump");
		
		animator = new Animator(sprite, anims);
		SetAnim(AnimState.IDLE);

		// Stopped at once so no jump is buffered when the character first appears.
		time_since_jump_pressed = new Timer(0.25f, false);
		time_since_jump_pressed.Stop();

		// Stack stomp setup

		stack_stomp_mat = new Material(mat);
		Texture stack_stomp_tex = Main.global_assets.Get<Texture>("stack_stomp_burst");
		stack_stomp_mat.SetTexture("_MainTex", stack_stomp_tex);

		stack_stomp_text = new Text(Main.fonts["large outline"],0,0);
		stack_stomp_text.SetLayer(Main.GAME_GUI);
		stack_stomp_text.SetAlign(Text.Align.CENTER, Text.VAlign.BOTTOM);
        stack_stomp_text.WithinScreen(true);
		stack_stomp_text.visible = false;

		stack_stomp_bg = new Sprite(stack_stomp_mat,stack_stomp_tex.width,stack_stomp_tex.height);
		stack_stomp_bg.SetLayer(-3.9f);
        
        // Combo setup

		combo_mat = new Material(mat);
		Texture combo_tex = Main.global_assets.Get<Texture>("combo_burst");
		combo_mat.SetTexture("_MainTex", combo_tex);

		combo_text = new Text(Main.fonts["large outline"],0,0);
		combo_text.SetLayer(Main.GAME_GUI);
		combo_text.SetAlign(Text.Align.CENTER, Text.VAlign.BOTTOM);
        combo_text.WithinScreen(true);
		combo_text.visible = false;

        combo_bg = new Sprite(combo_mat,combo_tex.width,combo_tex.height);
        combo_bg.SetLayer(-3.9f);

		// Spawn puff setup
		spawn_mat = new Material(mat);
		spawn_mat.SetTexture("_MainTex", spawn_puff_assets.tex);
		spawn_puff = new ParticleOneShot(spawn_mat,spawn_puff_assets.size.x,spawn_puff_assets.size.y, spawn_puff_assets.anims.GetAnim("spawn_puff"), 0.1f);
		spawn_puff.SetLayer(Main.FG_EFFECTS_LAYER);
		spawn_puff.active = false;

		caret_mat = new Material(mat);
		caret_mat.SetTexture("_MainTex", offscreen_caret);
        caret = new Sprite(caret_mat,offscreen_caret.width,offscreen_caret.height);
		caret.Offset(-8,0);
		caret.SetLayer(Main.FG_EFFECTS_LAYER);

		// Gib setup
		gib_mat =new Material(mat);
		gib_mat.SetTexture("_MainTex", gib_assets.tex);

		// Four gib particles, one for each entry in gib_offset and gib_velocity.
		gibs = new ParticlePhysics[4];

		for (int i = 0; i < gibs.Length; i ++) {
			gibs[i] = new ParticlePhysics(gib_mat, gib_assets.size.x, gib_assets.size.y, gib_assets.anims.GetAnim("gib"),false,true);
			gibs[i].SetLayer(Main.FG_EFFECTS_LAYER);
			gibs[i].active = false;
		}

		// Confetti setup
		confetti_mat =new Material(Main.pixel_material);
		confetti_mat.SetTexture("_BaseMap", confetti_assets.tex);

		confetti = new ParticleOneShot(confetti_mat,confetti_assets.size.x,confetti_assets.size.y, confetti_assets.anims.GetAnim("confetti"), 0.05f);
		confetti.SetLayer(Main.FG_EFFECTS_LAYER);
		confetti.active = false;

		SetAnimal(animal_type);

        changed_appearance = false;

		SetPalette(colour);

		// A separate GameObject carries the AudioSource so one-shot sounds come from the
		// character; Update moves it.
		game_object = new GameObject("character"+Main.player_character_manager.player_characters.Count);
		audio_source = game_object.AddComponent<AudioSource>();
		audio_source.volume = 1.0f;

        // Debug overlays that follow the boxes; the kill box keeps a fixed red, so its handle is
        // not stored.
        draw_collision_rect = Main.debug_drawing.FollowSquare(collision_rect);

        draw_prev_collision_rect = Main.debug_drawing.FollowSquare(prev_collision_rect);
        Main.debug_drawing.SetColour(draw_prev_collision_rect,128,0,128);

        int draw_kill_box = Main.debug_drawing.FollowSquare(kill_box);
        Main.debug_drawing.SetColour(draw_kill_box, 255, 0, 0);
    }


    /// <summary>
    /// Releases every sprite, text, particle and material the constructor made. splash and its
    /// material exist only after UpdateSplashTexture, hence the null checks.
    /// </summary>
    public void Destroy() {

        sprite.Destroy();
        crown.Destroy();
        GameObject.Destroy(crown_mat);
        spawn_puff.Destroy();
		GameObject.Destroy(spawn_mat);
        caret.Destroy();
        GameObject.Destroy(caret_mat);
        confetti.Destroy();
        GameObject.Destroy(confetti_mat);
        if (splash != null) {
            splash.Destroy();
        }
        if (splash_mat != null) {
            GameObject.Destroy(splash_mat);
        }
        stack_stomp_text.Destroy();
        stack_stomp_bg.Destroy();
        GameObject.Destroy(stack_stomp_mat);
        combo_text.Destroy();
        combo_bg.Destroy();
        GameObject.Destroy(combo_mat);
        for (int i = 0; i < gibs.Length; i ++) {
            gibs[i].Destroy();
        }
        GameObject.Destroy(gib_mat);

        GameObject.Destroy( audio_source );
        GameObject.Destroy( game_object );
    }

    /// <summary>
    /// Order matters here. Movement sets vel, each axis is then clamped to ±300 (a fall speed of
    /// 350 becomes 300), and pos integrates. The sprite, boxes and centre probe move before
    /// LevelCollision so it tests the new spot. CheckEnvironment runs after collisions so landing
    /// and water checks see the resolved position. ResetPressed comes after every press and release
    /// check of the frame.
    /// </summary>
    public virtual void Update(float deltaTime) {

		old_pos.x = pos.x;
		old_pos.y = pos.y;

		if (disable) {
			for (int i = 0; i < gibs.Length; i ++) {
				if (gibs[i].active) {
					gibs[i].Update(deltaTime);
				}
			}
			return;
		}

		// Holding left shift in debug mode swaps platforming for free flight.
		if (Main.debug_mode && Input.GetKey(KeyCode.LeftShift)) {
			DebugControl(deltaTime);
		} else {
			PlatformControl(deltaTime);
		}

		if (Mathf.Abs(vel.x) > max_velocity) {
			vel.x = max_velocity*Mathf.Sign(vel.x);
		}
		if (Mathf.Abs(vel.y) > max_velocity) {
			vel.y = max_velocity*Mathf.Sign(vel.y);
		}

		pos += vel*deltaTime;

		// The audio object sits at the pixel position divided by 16.
		game_object.transform.position = pos/16.0f;

		sprite.SetPos((int) pos.x, (int) pos.y);
		crown.SetPos((int) pos.x, (int) pos.y);
		// The crown is raised two pixels for the monkey.
		if (animal == AnimalType.MONKEY) {
			crown.y -= 2;
		}

		collision_rect.SetPos(sprite.x, sprite.y);
		kill_box.SetPos(sprite.x,sprite.y);
		center_check_point.SetPos(sprite.x, sprite.y);

		LevelCollision();
		ScreenCollision();
		CheckEnvironment();

		UpdateAnim(deltaTime);

		if (spawn_puff.active) {
			spawn_puff.Update(deltaTime);
		}

		if (confetti.active) {
			confetti.Update(deltaTime);
		}

        if (splash != null && splash.active)
        {
            splash.Update(deltaTime);
        }

        for (int i = 0; i < gibs.Length; i ++) {
			if (gibs[i].active) {
				gibs[i].Update(deltaTime);
			}
		}

		// The caret follows the sprite horizontally at a fixed height; Render shows it only near
		// the top edge.
		caret.SetPos(sprite.x, caret.GetHeight());

        stack_stomp_text.Update(deltaTime);
        combo_text.Update(deltaTime);

		UpdateMoveTimer(deltaTime);

		player_controller.ResetPressed();

		// Saved last, after collision snapping, so the next frame's LevelCollision compares
		// against where the box ended this frame.
		prev_collision_rect.SetPos(sprite.x, sprite.y);
    }

	/// <summary>
	/// Creates the splash material and particle on the first call and only retextures them
	/// afterwards. It must run before the character first enters water, since SetMoveMode uses
	/// splash without a null check. The negative offset lifts the splash by half its height minus
	/// two pixels.
	/// </summary>
	public void UpdateSplashTexture(SpriteAssets assets) {
		if (splash_mat == null) {
			splash_mat = new Material(Main.pixel_material);
		}
		if (splash == null) {
			splash = new ParticleOneShot(splash_mat, assets.size.x, assets.size.y, assets.anims.GetAnim("splash"), 0.075f);
			splash.sprite.Offset(0, -assets.size.y/2+2);
		}
		splash_mat.SetTexture("_BaseMap", assets.tex);
		splash.SetLayer(Main.FG_EFFECTS_LAYER);
		splash.active = false;
	}

	/// <summary>
	/// Draws the sprite and crown unless hidden, then active effects, the caret and any visible
	/// combo or stack stomp banner. With flicker set, flicker_on flips on each call, so the sprite
	/// appears every second frame.
	/// </summary>
	public void Render() {

		if (disable) {
			for (int i = 0; i < gibs.Length; i ++) {
				if (gibs[i].active) {
					gibs[i].Render();
				}
			}
		}

		if (!hide) {
            if (flicker)
            {
                flicker_on = !flicker_on;
                if (flicker_on)
                {
                    sprite.Render();
                }
            }
            else {
                sprite.Render();
            }

			if (show_crown) {
				crown.Render();
			}
		}

		if (spawn_puff.active) {
			spawn_puff.Render();
		}

        if (confetti.active)
        {
            confetti.Render();
        }

        if (splash != null && splash.active)
        {
            splash.Render();
        }

        for (int i = 0; i < gibs.Length; i ++) {
			if (gibs[i].active) {
				gibs[i].Render();
			}
		}

		// The caret is drawn only while the feet are less than 16 pixels from the top.
		if (sprite.y < 16) {
			caret.Render();
		}

		stack_stomp_text.Render();
        if (stack_stomp_text.visible)
        {
            stack_stomp_bg.Render();
        }

        combo_text.Render();
        if (combo_text.visible) {
            combo_bg.Render();
        }
	}

	/// <summary>
	/// Restarts the jump buffer on a fresh press before dispatching, so the ground handler sees
	/// either a press from this frame or one still running from the air.
	/// </summary>
	private void PlatformControl(float deltaTime) {
		// Check if the player is jumping
		time_since_jump_pressed.Update(deltaTime);
		if (player_controller.GetPressed(PlayerController.Button.JUMP)) {
            time_since_jump_pressed.Restart(0.0f);
		}

		switch (move_mode) {
			case Movement.GROUND:
				GroundMovement(deltaTime);
				break;
			case Movement.AIR:
				AirMovement(deltaTime);
				break;
			case Movement.WATER:
				WaterMovement(deltaTime);
				break;
			case Movement.FLOATING:
				FloatingMovement(deltaTime);
				break;
			default:
				break;
		}
	}

	private bool walking;

	/// <summary>
	/// Horizontal control, friction, jumping and dropping while standing. Releasing a direction
	/// above 81 px/s throws dust on that side. This mode applies no gravity; leaving the ground is
	/// detected by CheckEnvironment.
	/// </summary>
	private void GroundMovement(float deltaTime) {

		if (player_controller.GetReleased(PlayerController.Button.LEFT) && vel.x < -dust_threshold) {
			Main.particle_manager.CreateDustPuff(ground_check_point.x-8,ground_check_point.y-2);
		}
		if (player_controller.GetReleased(PlayerController.Button.RIGHT) && vel.x > dust_threshold) {
			Main.particle_manager.CreateDustPuff(ground_check_point.x+8,ground_check_point.y-2);
		}

		walking = false;
        // Walking controls
        if (player_controller.Get(PlayerController.Button.LEFT)) {
            walking = true;
            // Accelerates at 1000 px/s², about 16.7 per frame at 60 fps, so the 90 cap is reached
            // in six frames; left wins when both directions are held.
            vel.x -= walk_speed * deltaTime;
        } else {
            if (player_controller.Get(PlayerController.Button.RIGHT)) {
                walking = true;
                vel.x += walk_speed * deltaTime;
            }
        }

        if (Mathf.Abs(vel.x) > max_walk_speed) {
            vel.x = max_walk_speed * Mathf.Sign(vel.x);
        }

        // Snap player to 0 if their input changed direction
        if (!walking && Mathf.Sign(vel.x) != Mathf.Sign(last_x_vel)) {
            // Mathf.Sign treats zero as positive. Example at 60 fps with no input: vel.x of 3
            // passes this check, and friction of 400*(1/60) = 6.67 takes it to -3.67. Next frame
            // the sign differs from last_x_vel of 3, so vel.x is set to 0 instead of sliding back.
            vel.x = 0;
        }
        last_x_vel = vel.x;

        // Friction
        current_friction = ground_friction;
        // Friction doubles to 400 when coasting with no direction held, and a SLIPPERY block under
        // the centre probe overrides both with 0.1.
        if (vel.x != 0.0f && !player_controller.Get(PlayerController.Button.RIGHT) && !player_controller.Get(PlayerController.Button.LEFT)) {
            current_friction *= 2.0f;
        }
        if (Main.block_properties.GetProperty(ground_block, BlockProperties.Property.SLIPPERY)) {
            current_friction = ice_friction;
        }

        if (vel.x != 0.0f) {
            vel.x -= vel.x > 0.0f ? current_friction * deltaTime : -current_friction * deltaTime;
        }
        
        // Jumping
        if (time_since_jump_pressed.Running()) {
            // A buffered press gives an upward kick of 180. The buffer is stopped on every ground
            // frame, so one press gives one jump.
            vel.y -= jump_strength;
            jumping = true;
			SetMoveMode(Movement.AIR);
			Sound("jump");
        }
        time_since_jump_pressed.Stop();

		// Dropping works only on pass-through platforms; a SOLID flag under either foot corner
		// blocks it. The character is lowered one pixel, and drop_through_platform keeps
		// TileCollide from landing on the platform at once.
		if (player_controller.GetPressed(PlayerController.Button.DROP)) {
            if ((ground_flags & BlockProperties.Property.PLATFORM)!=0 && (ground_flags & BlockProperties.Property.SOLID)==0) {
				drop_through_platform = true;
				pos.y += 1;
				SetMoveMode(Movement.AIR);
			}
		}
	}

	/// <summary>
	/// Gravity is 300 and air steering is capped at 70, so a ground speed of 90 is cut to 70 on the
	/// first air frame. Jump at 60 fps: holding jump, vel.y rises from -180 by 5 a frame and peaks
	/// after 36 frames; releasing at once adds 10 more per frame, so it peaks after 12.
	/// </summary>
	private void AirMovement(float deltaTime) {
		vel.y  += gravity*deltaTime;

		// Walking controls
		if (player_controller.Get(PlayerController.Button.LEFT)) {
			vel.x -= air_walk_speed * deltaTime;
		} else if (player_controller.Get(PlayerController.Button.RIGHT)) {
			vel.x += air_walk_speed * deltaTime;
		}
		if (Mathf.Abs(vel.x) > max_air_walk_speed) {
			vel.x = max_air_walk_speed * Mathf.Sign(vel.x);
		}

		// Jumping
		if (jumping) {
			if (!player_controller.Get(PlayerController.Button.JUMP)) {
				vel.y += jump_falloff;
			}
			if (vel.y > 0.0f) {
				jumping = false;
			}
		}
	}

	/// <summary>
	/// Same steering as in air, but with upward buoyancy and no jumping. CheckEnvironment detects
	/// leaving the water.
	/// </summary>
	private void WaterMovement(float deltaTime) {
		vel.y  += water_gravity*deltaTime;

		// Walking controls
		if (player_controller.Get(PlayerController.Button.LEFT)) {
			vel.x -= air_walk_speed * deltaTime;
		} else if (player_controller.Get(PlayerController.Button.RIGHT)) {
			vel.x += air_walk_speed * deltaTime;
		}
		if (Mathf.Abs(vel.x) > max_air_walk_speed) {
			vel.x = max_air_walk_speed * Mathf.Sign(vel.x);
		}
	}

	/// <summary>
	/// No vertical force acts, so the character stays at the height set on leaving the water. Jump
	/// is read as held, not buffered, so holding it jumps on the first floating frame.
	/// </summary>
	private void FloatingMovement(float deltaTime) {
		// Walking controls
		if (player_controller.Get(PlayerController.Button.LEFT)) {
			vel.x -= air_walk_speed * deltaTime;
		} else if (player_controller.Get(PlayerController.Button.RIGHT)) {
			vel.x += air_walk_speed * deltaTime;
		}
		if (Mathf.Abs(vel.x) > max_air_walk_speed) {
			vel.x = max_air_walk_speed * Mathf.Sign(vel.x);
		}

		// Jumping
		if (player_controller.Get(PlayerController.Button.JUMP)) {
			vel.y -= jump_strength;
			jumping = true;
			SetMoveMode(Movement.AIR);
			Sound("jump");
		}
	}

	/// <summary>
	/// Decides mode changes from the surroundings after collision. On ground, the character leaves
	/// if neither foot corner is STANDABLE. In air, it enters water when the body centre is in a
	/// WATER block, and in water or floating it returns to air once the centre is out.
	/// previous_tile_height is written last, so this frame's checks, including TileCollide earlier,
	/// use the previous frame's row.
	/// </summary>
	private void CheckEnvironment() {
        center_block = Main.level_data.GetBlockAtPixel(center_check_point.x, center_check_point.y);
		switch (move_mode) {
			case Movement.GROUND:
				UpdateGroundFlags();
				if ((ground_flags & BlockProperties.Property.STANDABLE) == 0) {
					SetMoveMode(Movement.AIR); 
				}
				break;
			case Movement.AIR:
				if (Main.block_properties.GetProperty(center_block, BlockProperties.Property.WATER)) {
					SetMoveMode(Movement.WATER); 
				}
				// A drop-through ends once the sprite is in a lower tile row than in the previous
				// frame.
				if (drop_through_platform && ((sprite.y>>Main.TILE_SHIFT) > previous_tile_height)) {
					drop_through_platform = false;
				}
				break;
			case Movement.WATER:
				if (!Main.block_properties.GetProperty(center_block, BlockProperties.Property.WATER)) {
					SetMoveMode(Movement.AIR); 
				}
				break;
			case Movement.FLOATING:
				if (!Main.block_properties.GetProperty(center_block, BlockProperties.Property.WATER)) {
					SetMoveMode(Movement.AIR); 
				}
				break;
			default:
				break;
		}
		previous_tile_height = sprite.y >> Main.TILE_SHIFT;
	}

	/// <summary>
	/// Samples the three probes one pixel under the feet. ground_block comes from the centre probe
	/// and decides slipperiness. ground_flags combines both corner blocks, so one supported corner
	/// is enough to stand.
	/// </summary>
	private void UpdateGroundFlags() {


        ground_check_point.SetPos(sprite.x, sprite.y);
		ground_block = Main.level_data.GetBlockAtPixel(ground_check_point.x, ground_check_point.y);

		left_ground_check_point.SetPos(sprite.x, sprite.y);
        left_ground_block = Main.level_data.GetBlockAtPixel(left_ground_check_point.x, left_ground_check_point.y);

        right_ground_check_point.SetPos(sprite.x, sprite.y);
        right_ground_block = Main.level_data.GetBlockAtPixel(right_ground_check_point.x, right_ground_check_point.y);

        ground_flags = Main.block_properties.GetProperties(right_ground_block)|Main.block_properties.GetProperties(left_ground_block);
	}

	/// <summary>
	/// Free flight: each held direction accelerates at 500 px/s². Friction of 200 px/s² acts on
	/// both axes and zeroes any component smaller than one frame of it (3.33 at 60 fps) instead of
	/// flipping its sign. The bracket keys step the palette index.
	/// </summary>
	private void DebugControl(float deltaTime) {
		if (player_controller.Get(PlayerController.Button.LEFT)) {
			vel.x -= (walk_speed/2.0f) * deltaTime;
		} else if (player_controller.Get(PlayerController.Button.RIGHT)) {
			vel.x += (walk_speed/2.0f) * deltaTime;
		}
		if (player_controller.Get(PlayerController.Button.JUMP)) {
			vel.y -= (walk_speed/2.0f) * deltaTime;
		} else if (player_controller.Get(PlayerController.Button.DROP)) {
			vel.y += (walk_speed/2.0f) * deltaTime;
		}

		// Friction
		float friction = ground_friction*deltaTime;
		if (Mathf.Abs(friction) > Mathf.Abs(vel.x)) {
			vel.x = 0.0f;
		} else {
			vel.x -= vel.x > 0.0f ? friction : -friction;
		}
		if (Mathf.Abs(friction) > Mathf.Abs(vel.y)) {
			vel.y = 0.0f;
		} else {
			vel.y -= vel.y > 0.0f ? friction : -friction;
		}

		if (Input.GetKeyDown(KeyCode.LeftBracket)) {
			sprite.SetPalette(sprite.GetPalette()-1);
			Debug.Log("Palette "+ sprite.GetPalette());
		}
		if (Input.GetKeyDown(KeyCode.RightBracket)) {
			sprite.SetPalette(sprite.GetPalette()+1);
			Debug.Log("Palette "+ sprite.GetPalette());
		}

		if (Input.GetKeyDown(KeyCode.Q)) {
			Debug.Log("Y before: "+sprite.y);
			Debug.Log("Y after: "+sprite.y);
		}
	}

	/// <summary>
	/// Keeps pos on the screen: more than 80 pixels above the top resets y to 0, the bottom edge
	/// acts as ground, and the sides stop horizontal motion. Only pos changes here; the sprite
	/// follows on the next Update.
	/// </summary>
	private void ScreenCollision() {
		if (pos.y < -80.0f) {
			pos.y = 0.0f;
			vel.y = 0.0f;
		}
		if (pos.y > Main.SCREEN_PX_HEIGHT) {
			pos.y = Main.SCREEN_PX_HEIGHT;
			vel.y = 0.0f;
			SetMoveMode(Movement.GROUND);
		}
		if (pos.x < 0.0f) {
			pos.x = 0.0f;
			vel.x = 0.0f;
		}
		if (pos.x > Main.SCREEN_PX_WIDTH) {
			pos.x = Main.SCREEN_PX_WIDTH;
			vel.x = 0.0f;
		}
	}

	private bool x_collide;
	private bool y_collide;

	/// <summary>
	/// Resolves overlap one axis at a time. x_collide tests the new horizontal position with the
	/// old vertical span and y_collide the reverse, so hitting a wall while falling pushes only
	/// sideways. Debug colours: white for no hit, yellow vertical, green horizontal, red both,
	/// purple diagonal only.
	/// </summary>
	private void LevelCollision() {

        Main.debug_drawing.SetColour(draw_collision_rect, 255, 255, 255);
        if (TileCollide(collision_rect, collision_rect)) {

            x_collide = TileCollide(collision_rect, prev_collision_rect);
            y_collide = TileCollide(prev_collision_rect, collision_rect);
            
            // Yellow
            if (y_collide && !x_collide) {
                Main.debug_drawing.SetColour(draw_collision_rect,255, 255, 0);
            } else if (x_collide && !y_collide) {
                // Green
                Main.debug_drawing.SetColour(draw_collision_rect,0, 255, 0);
            }else if (!x_collide && !y_collide) {
                // Purple
                Main.debug_drawing.SetColour(draw_collision_rect, 255, 0, 255);
            }else if (x_collide && y_collide) {
                // Red
                Main.debug_drawing.SetColour(draw_collision_rect, 255, 0, 0);
            }

            // When only the full diagonal move overlaps, falling counts as a landing and anything
            // else as a wall hit.
            if (!x_collide && !y_collide) {
                if (vel.y > 0.0f) {
                    x_collide = false;
                    y_collide = true;
                } else {
                    x_collide = true;
                    y_collide = false;
                }
            }

            if (y_collide) {
                // Snaps to the top of the sprite's tile row, then backs off by the box's extent;
                // with a shift of 4, a y of 37 becomes 32 before the offset. Landing switches to
                // GROUND, and pos is copied back so the next integration starts from the snapped
                // spot.
                sprite.y = (sprite.y >> Main.TILE_SHIFT) << Main.TILE_SHIFT;
                if (vel.y > 0.0f) {
                    sprite.y -= collision_rect.bottom_size + 1;
                    SetMoveMode(Movement.GROUND);
                } else {
                    sprite.y -= collision_rect.top_size;
                }
                pos.y = sprite.y;
                vel.y = 0.0f;
            }

            if (x_collide) {
                // Same snapping horizontally: moving right uses the box's right extent against the
                // tile width, moving left uses its left extent, and horizontal speed is zeroed.
                sprite.x = (sprite.x >> Main.TILE_SHIFT) << Main.TILE_SHIFT;
                if (vel.x > 0.0f) {
                    sprite.x -= (collision_rect.right_size - Main.TILE_SIZE_PX) + 1;
                } else {
                    sprite.x -= collision_rect.left_size;
                }
                pos.x = sprite.x;
                vel.x = 0.0f;
            }
        }
    }

	/// <summary>
	/// Takes x edges from the first box and y edges from the second, and records bottom_flags as a
	/// side effect. When falling and not dropping through, the bottom corners hit SOLID blocks, or
	/// PLATFORM blocks only in the frame the sprite enters a lower tile row, which makes platforms
	/// one-way. The top corners are checked for solid pixels in that case too. Otherwise all four
	/// corners are checked.
	/// </summary>
	private bool TileCollide(CollisionRect x_axis, CollisionRect y_axis) {
		if (vel.y > 0.0f && !drop_through_platform) {
			bottom_left_block  = Main.level_data.GetBlockAtPixel(x_axis.left_edge , y_axis.bottom_edge);
			bottom_right_block = Main.level_data.GetBlockAtPixel(x_axis.right_edge, y_axis.bottom_edge);
			bottom_flags = Main.block_properties.GetProperties(bottom_left_block) | Main.block_properties.GetProperties(bottom_right_block);
			if ((bottom_flags & BlockProperties.Property.SOLID) != 0) {
				return true;
			}
			if ((bottom_flags & BlockProperties.Property.PLATFORM) != 0 && ((sprite.y>>Main.TILE_SHIFT) > previous_tile_height)) {
				return true;
			}
			return Main.level_data.IsSolidPixel(x_axis.left_edge , y_axis.top_edge) ||
				   Main.level_data.IsSolidPixel(x_axis.right_edge, y_axis.top_edge);
		} else {
			return Main.level_data.IsSolidPixel(x_axis.left_edge , y_axis.top_edge) ||
				   Main.level_data.IsSolidPixel(x_axis.right_edge, y_axis.top_edge) ||
				   Main.level_data.IsSolidPixel(x_axis.left_edge , y_axis.bottom_edge) ||
				   Main.level_data.IsSolidPixel(x_axis.right_edge, y_axis.bottom_edge);
		}
	}

	/// <summary>
	/// On the ground, walk plays while left or right is held, else idle. Off the ground the
	/// animators stop and a still jump frame is chosen by vel.y: frame 0 when rising faster than
	/// 0.75, frame 1 within ±0.75, frame 2 when falling faster (±0.25 in water). The jump animation
	/// needs at least three frames. Setting anim_state to JUMP makes the next ground frame restart
	/// idle or walk.
	/// </summary>
	private void UpdateAnim(float deltaTime) {

		if (move_mode == Movement.GROUND) {
			if (player_controller.Get(PlayerController.Button.LEFT) || player_controller.Get(PlayerController.Button.RIGHT)) {
				SetAnim(AnimState.WALK);
			} else {
				SetAnim(AnimState.IDLE);
			}
		} else {
			if (move_mode == Movement.WATER) {
				animator.Stop();
				crown_animator.Stop();
				anim_state = AnimState.JUMP;
				if (vel.y < -jump_anim_threshold_water) {
					sprite.SetFrame(jump_anim[0]);
					crown.SetFrame(jump_anim[0]);
				}
				if (vel.y >= -jump_anim_threshold_water && vel.y <= jump_anim_threshold_water) {
					sprite.SetFrame(jump_anim[1]);
					crown.SetFrame(jump_anim[1]);
				}
				if (vel.y > jump_anim_threshold_water) {
					sprite.SetFrame(jump_anim[2]);
					crown.SetFrame(jump_anim[2]);
				}
			} else {
				animator.Stop();
				crown_animator.Stop();
				anim_state = AnimState.JUMP;
				if (vel.y < -jump_anim_threshold) {
					sprite.SetFrame(jump_anim[0]);
					crown.SetFrame(jump_anim[0]);
				}
				if (vel.y >= -jump_anim_threshold && vel.y <= jump_anim_threshold) {
					sprite.SetFrame(jump_anim[1]);
					crown.SetFrame(jump_anim[1]);
				}
				if (vel.y > jump_anim_threshold) {
					sprite.SetFrame(jump_anim[2]);
					crown.SetFrame(jump_anim[2]);
				}
			}
		}

		// Facing changes only on a fresh press, so the last direction pressed wins.
		if (player_controller.GetPressed(PlayerController.Button.LEFT)) {
			sprite.Flip(Sprite.FlipDir.HOR);
			crown.Flip(Sprite.FlipDir.HOR);
		}

		if (player_controller.GetPressed(PlayerController.Button.RIGHT)) {
			sprite.Flip(Sprite.FlipDir.NONE);
			crown.Flip(Sprite.FlipDir.NONE);
		}

		animator.Update(deltaTime);
		crown_animator.Update(deltaTime);
	}

	/// <summary>
	/// Does nothing if the state is unchanged, so calling it every frame does not restart the loop.
	/// Only IDLE and WALK start animations; other states are just recorded.
	/// </summary>
	private void SetAnim(AnimState anim) {
		if (anim_state == anim) {
			return;
		}
		switch(anim) {
			case AnimState.IDLE:
				animator.Play("idle");
				crown_animator.Play("idle");
				break;
			case AnimState.WALK:
				animator.Play("walk");
				crown_animator.Play("walk");
                break;
            default:
                break;
		}
		anim_state = anim;
	}

	/// <summary>
	/// Ground cannot be entered from water, floating only from water, and re-entering water is
	/// ignored, so the splash plays once. Entering water places the splash at the centre probe's
	/// tile boundary and sets a downward plunge. A request for air while in water gives FLOATING:
	/// the sprite goes to its tile top minus one plus eight, which puts the centre probe, seven
	/// above the feet, on that tile's top row. Landing copies vel.x into last_x_vel so
	/// GroundMovement's sign check starts fresh.
	/// </summary>
	private void SetMoveMode(Movement new_mode) {
		if (new_mode == Movement.GROUND && move_mode == Movement.WATER) {
			return;
		}
		if (new_mode == Movement.FLOATING && move_mode != Movement.WATER) {
			return;
		}
		if (new_mode == Movement.WATER  && move_mode == Movement.WATER) {
			return;
		}
		if (new_mode == Movement.WATER  && move_mode != Movement.WATER) {
			Sound("splash");
			splash.active = true;
			splash.SetPos(center_check_point.x, (center_check_point.y/Main.TILE_SIZE_PX)*Main.TILE_SIZE_PX);
			vel.y = plunge_force;
		}
		if (new_mode == Movement.AIR && move_mode == Movement.WATER) {
			move_mode = Movement.FLOATING;
			vel.y = 0.0f;
			sprite.y = ((sprite.y>>Main.TILE_SHIFT) << Main.TILE_SHIFT) - 1;
			sprite.y += 8;
			pos.y = sprite.y;
			combo_counter = 0;
		} else {
			if (new_mode == Movement.GROUND) {
				last_x_vel = vel.x;
                changed_appearance = false;
				Main.particle_manager.CreateDustPuff(center_check_point.x, center_check_point.y + 4);
				drop_through_platform = false;
				combo_counter = 0;
			}
			move_mode = new_mode;
		}
	}

	/// <summary>
	/// Each clip plays at a random pitch between 0.9 and 1.1 from "sfx/" plus the id; a custom
	/// spring clip, when set, takes precedence.
	/// </summary>
	private void Sound(string id) {
        audio_source.pitch = UnityEngine.Random.Range(pitch_min, pitch_max);
		AudioClip clip = Main.global_assets.Get<AudioClip>("sfx/"+id);
		if (id == "spring" && spring_sound_custom != null) {
			clip = spring_sound_custom;
		}
		audio_source.PlayOneShot(clip);
	}

	/// <summary>
	/// Releases any previous controller first. UnassignController also clears active, and assigning
	/// does not set it again.
	/// </summary>
	public void AssignController(PlayerController pc) {
		UnassignController();
		player_controller = pc;
		player_controller.Assign(this);
	}
	public PlayerController GetController() {
		return player_controller;
	}
	public void UnassignController() {
		if (player_controller != null) {
			player_controller.Unassign();
		}
		player_controller = null;
		active = false;
	}

    /// <summary>
    /// Idle time in seconds, reset on any frame with input; Update calls this every frame, so a
    /// controller must be assigned.
    /// </summary>
    public void UpdateMoveTimer(float deltaTime) {
		time_since_last_moved += deltaTime;
		if (player_controller.InputDetected()) {
			time_since_last_moved = 0.0f;
		}
	}
	public float TimeSinceLastMoved() {
		return time_since_last_moved;
	}
	public int GetX() {
		return sprite.x;
	}
	public int GetY() {
		return sprite.y;
	}
	public float GetVelY() {
		return vel.y;
	}
	public Vector2 GetPos() {
		return pos;
	}

	public BlockProperties.Type GetOverlappingBlock() {
		return center_block;
	}

	/// <summary>
	/// Bounce after stomping another character. Holding jump gives a full jump that can still be
	/// cut short; otherwise a fixed bounce of 75. In that second branch the velocity is set after
	/// SetMoveMode, so it survives the water-to-floating switch that zeroes vel.y. Each call adds
	/// one to the combo.
	/// </summary>
	public void GotKill() { 
		if (player_controller.Get(PlayerController.Button.JUMP)) {
			vel.y = -jump_strength;
			jumping = true;
			SetMoveMode(Movement.AIR);
		} else {
			SetMoveMode(Movement.AIR);
			vel.y = kill_bounce_strength;
		}
        combo_counter++;
	}

	/// <summary>
	/// The "censored" setting chooses confetti and a lolly burst over gibs and blood; the sound id
	/// is used only on the blood path.
	/// </summary>
	public void Kill(string sound = "death") {
		if (Main.settings.GetBool("censored")) {
			CensoredDeath();
		} else {
			BloodDeath(sound);
		}
	}

	private void CensoredDeath() {
		confetti.active = true;
		confetti.SetPos(center_check_point.x, center_check_point.y);

		Main.particle_manager.CreateLollyExplosion(center_check_point.x, center_check_point.y);

		Sound("firework");
	}

	/// <summary>
	/// Throws the four gibs from around the centre probe. Example: gib 0 starts 4 left and 4 up,
	/// with velocity (-50,-100) plus up to ±30 on each axis, so x lies between -80 and -20 and y
	/// between -130 and -70.
	/// </summary>
	private void BloodDeath(string sound) {
		for (int i = 0; i < gibs.Length; i ++) {
			Vector2Int offset = gib_offset[i];
			Vector2 gib_velocity = this.gib_velocity[i];
			float rand_offset_x = Random.Range(0.0f,gib_vel_variance*2.0f)-gib_vel_variance;
			float rand_offset_y = Random.Range(0.0f,gib_vel_variance*2.0f)-gib_vel_variance;

			gibs[i].active = true;
			gibs[i].SetPos(center_check_point.x+offset.x, center_check_point.y+offset.y);
			gibs[i].SetVel(gib_velocity.x+rand_offset_x, gib_velocity.y+rand_offset_y);
		}

        Main.particle_manager.CreateBloodExplosion(center_check_point.x, center_check_point.y);

        Sound(sound);
    }

	/// <summary>
	/// Places pos half a tile right of and 15 pixels below new_pos, and syncs the sprite at once.
	/// Velocity is cleared and the mode is set to AIR directly, bypassing SetMoveMode's rules and
	/// effects. old_pos is matched so it shows no movement from the previous location.
	/// </summary>
	public void Spawn(Vector2 new_pos) {
		pos.x = new_pos.x + Main.TILE_SIZE_PX_HALF;
		pos.y = new_pos.y + 15;
		sprite.x = (int) pos.x;
		sprite.y = (int) pos.y;

		spawn_puff.active = true;
		spawn_puff.SetPos(sprite.x, sprite.y);
		move_mode = Movement.AIR;
		hide = false;

		vel.x = 0.0f;
		vel.y = 0.0f;

		old_pos.x = pos.x;
		old_pos.y = pos.y;
	}

	/// <summary>
	/// Plays the puff and hides the sprite and crown; physics and collision keep running in Update.
	/// </summary>
	public void Despawn() {
		spawn_puff.active = true;
		spawn_puff.SetPos(sprite.x, sprite.y);
		hide = true;
	}



	/// <summary>
	/// Returns false without moving when a solid pixel sits at the leading edge at centre height.
	/// In air or water, a positive push becomes 1 pixel and any other becomes -1. The box is placed
	/// from pos rather than sprite, and the move is undone on tile overlap, with true returned
	/// either way. TileCollide's result depends on vel.y here.
	/// </summary>
	public bool Push(float push_amount) {
		if (push_amount > 0.0f) {
			if (Main.level_data.IsSolidPixel(collision_rect.right_edge, center_check_point.y)) {
				return false; 	
			}
		} else if (push_amount < 0.0f) {
			if (Main.level_data.IsSolidPixel(collision_rect.left_edge, center_check_point.y)) {
				return false; 	
			}
		}

		if (move_mode == Movement.AIR || move_mode == Movement.WATER) {
            if (push_amount > 0.0f) {
                push_amount = 1.0f;
            } else {
                push_amount = -1.0f;
            } 
		}

        pos.x += push_amount;
        collision_rect.SetPos( (int) pos.x, (int) pos.y);
        if (TileCollide(collision_rect, collision_rect)) {
            pos.x -= push_amount;
            collision_rect.SetPos( (int) pos.x, (int) pos.y);
        }

		return true;
	}

	/// <summary>
	/// Sets a fixed upward speed of 250 and plays the spring sound; the movement mode is left to
	/// later checks.
	/// </summary>
	public void Spring() {
		vel.y = -spring_force;
		Sound("spring");

	}

	public BlockProperties.Type GetCenterBlock() {
		return center_block;
	}

	/// <summary>
	/// Refreshes the centre probe from the sprite before placing confetti there, then plays the
	/// change sound.
	/// </summary>
	public void Magic() {
		center_check_point.SetPos(sprite.x, sprite.y);
		confetti.active = true;
		confetti.SetPos(center_check_point.x, center_check_point.y);

		Sound("change");
	}
	

	/// <summary>
	/// Unless palettes are disabled, the index goes to the sprite and to the spawn, gib, caret,
	/// stack stomp and combo materials; the crown, confetti and splash keep theirs. colour and
	/// changed_appearance are set either way.
	/// </summary>
	public void SetPalette(int index) {
		colour = index;

		if (!Main.settings.GetBool("disable palettes")) {
			sprite.SetPalette(index);

			spawn_mat.SetInt(Shader.PropertyToID("_PaletteSwapIndex"), index);
			gib_mat.SetInt(Shader.PropertyToID("_PaletteSwapIndex"), index);
			caret_mat.SetInt(Shader.PropertyToID("_PaletteSwapIndex"), index);
			stack_stomp_mat.SetInt(Shader.PropertyToID("_PaletteSwapIndex"), index);
            combo_mat.SetInt(Shader.PropertyToID("_PaletteSwapIndex"), index);
		}
		changed_appearance = true;
	}

	/// <summary>
	/// Stores the animal type, which Update checks to raise the crown for the monkey, and flags the
	/// appearance change.
	/// </summary>
	public void SetAnimal(int index) {
		Texture tex = animal_textures[0];

		sprite.SetTexture(tex);
        changed_appearance = true;
        animal = (AnimalType) index;
	}

	public Movement GetMoveMode() {
		return move_mode;
	}

	public void ShowCrown(bool b) {
		show_crown = b;
	}

    /// <summary>
    /// Clears gibs and flicker and returns to AIR; position, velocity and visibility are left to
    /// Spawn.
    /// </summary>
    public void Reset() {
		for (int i = 0; i < gibs.Length; i++) {
			gibs[i].Reset();
		}
        flicker = false;
        move_mode = Movement.AIR;
    }

    /// <summary>
    /// The text is anchored 27 pixels (height 19 plus 8) above the feet, and the burst is centred
    /// on its x and raised 12 more. Example: feet at (100,200) put the text at (100,173).
    /// </summary>
    public void ShowCombo() {
        combo_text.SetText("COMBO\nx" + combo_counter, 3.0f);
        combo_text.SetPos(GetX(), GetY() - height - 8);
        combo_bg.SetPos(combo_text.GetX() - combo_bg.GetWidth() / 2, combo_text.GetY() - combo_bg.GetHeight() / 2 - 12);
    }

    /// <summary>
    /// Same layout as ShowCombo with three lines of text, so the burst is raised 16 instead of 12.
    /// </summary>
    public void ShowStackStomp(int stack_count) {
        stack_stomp_text.SetText("STACK\nSTOMP\n"+stack_count, 3.0f);
        stack_stomp_text.SetPos(GetX(), GetY() - height - 8);
        stack_stomp_bg.SetPos(stack_stomp_text.GetX() - stack_stomp_bg.GetWidth() / 2, stack_stomp_text.GetY() - stack_stomp_bg.GetHeight() / 2 - 16);
    }

    /// <summary>
    /// Disabling spawns the character near (-1000,-1000), far off-screen, and parks the box there;
    /// Update then only advances gibs, so an earlier death keeps playing. Enabling only clears the
    /// flag and leaves the character where it was.
    /// </summary>
    public void Disable(bool b) {
        disable = b;
        
        if (b) {
            Spawn(new Vector2(-1000, -1000));
            collision_rect.SetPos(-1000, -1000);
        }
    }

    public bool IsDisabled() {
        return disable;
    }
}
