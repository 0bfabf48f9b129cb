/*
 * Defines the particle base types. Particle keeps a float position and velocity and copies the
 * position into an integer-positioned sprite on each Update; Reset clears the velocity and marks
 * it inactive. ParticleAnimated adds a ping-pong animation that pauses at each end and wraps its
 * position around the screen. ParticleBat adds random wandering kept inside the screen and above a
 * floor line.
 */
using System;
using UnityEngine;

/*------------------------------------------------------------------
						"deluxe" Particle
------------------------------------------------------------------*/

 public class Particle {
	public Sprite sprite;
	protected Vector2 vel;
	/// <summary>
	/// Kept as floats so sub-pixel motion accumulates; the sprite receives the truncated value.
	/// </summary>
	protected Vector2 pos;

	/// <summary>
	/// Cleared by Reset, and by ParticlePhysics when the particle leaves the screen.
	/// </summary>
	public bool active=true;

	public Particle( Material material, int width, int height ) {
		sprite = new Sprite( material, width, height, true );
		sprite.SetLayer( Main.BG_EFFECTS_LAYER );
	}

	public void Destroy() {
		sprite.Destroy();
	}

	public void SetPos( float x, float y ) {
		pos.x = x;
		pos.y = y;
		sprite.SetPos( (int)pos.x, (int)pos.y );
	}

	public void SetLayer( float layer ) {
		sprite.SetLayer( layer );
	}

	public void SetVel( float x, float y ) {
		vel.x = x;
		vel.y = y;
	}

	public virtual void Update( float deltaTime ) {
		pos.x += (vel.x * deltaTime);
		pos.y += (vel.y * deltaTime);
		sprite.SetPos( (int)pos.x, (int)pos.y );
	}

	public void Render() {
		sprite.Render();
	}

	public virtual void Reset() {
		vel.x = 0;
		vel.y = 0;
		active = false;
	}
}

/*------------------------------------------------------------------
						"animated" particle
------------------------------------------------------------------*/

public class ParticleAnimated : Particle{
	Timer anim_timer;
	Timer hold_timer;

	int frame_dir=1;
	int cur_frame=0;

	TileUVs[] anim;

	/// <summary>
	/// Wrap limits set one sprite size beyond each screen edge.
	/// </summary>
	int left_edge, right_edge, top_edge, bottom_edge;

	public ParticleAnimated( Material material, int width, int height, TileUVs[] anim = null, float rate = 0 ) : base(material, width, height ) {

		anim_timer = new Timer( rate, true );
		hold_timer = new Timer( rate, false );
		if (anim!=null) {
			SetAnim( anim );
			sprite.SetFrame( anim[0] );
		}

		left_edge   = 0 - width;
		right_edge  = Main.SCREEN_PX_WIDTH + width;
		top_edge    = 0 - height;
		bottom_edge = Main.SCREEN_PX_HEIGHT + height;
	}

	public override void Update( float deltaTime ) {
		base.Update( deltaTime );

		// While the hold timer runs, the particle still moves, but animation and screen wrapping
		// are skipped.
		if (!hold_timer.Expired()) {
			hold_timer.Update( deltaTime );
			return;
		}

		anim_timer.Update( deltaTime );

		if ( anim_timer.JustExpired() ) {
			cur_frame += this.frame_dir;
			// Ping-pong example with 4 frames: 1, 2, 3, then 4 is out of range, so the direction
			// flips, the frame clamps to 3 and a hold starts; then 2, 1, and reaching 0 flips
			// again.
			if (cur_frame >= anim.Length || cur_frame<=0) {
				frame_dir *= -1;
				hold_timer.Restart( 0 );
				cur_frame = clamp(cur_frame, 0, anim.Length-1 );
			}
			sprite.SetFrame( anim[cur_frame] );
		}

		//wrap on edge of screen
		if (pos.x < left_edge)   { pos.x += Main.SCREEN_PX_WIDTH; }
		if (pos.x > right_edge)  { pos.x -= Main.SCREEN_PX_WIDTH; }
		if (pos.y < top_edge)    { pos.y += Main.SCREEN_PX_HEIGHT; }
		if (pos.y > bottom_edge) { pos.y -= Main.SCREEN_PX_HEIGHT; }
	}

	public void SetAnim( TileUVs[] uv_tiles ) {
		this.anim = uv_tiles;
		//set base frame
		sprite.SetFrame( this.anim[cur_frame] );
	}

	public void RandomFrame() {
		this.cur_frame = UnityEngine.Random.Range( 0, this.anim.Length-1 );
	}

	public void SetRate( float seconds ) {
		hold_timer.Restart( seconds );
		anim_timer.Restart( seconds );
	}

	//returns the particle to a default state
	public override void Reset() {
		base.Reset();
		cur_frame=0;
		hold_timer.Restart( 0 );
		anim_timer.Restart( 0 );
		active = false;
		// Restores the default layer, so a reused foreground snowflake does not keep its layer.
		SetLayer( Main.BG_EFFECTS_LAYER );
	}

	int clamp( int input, int min, int max ) {
		if (input<min) { return min; }
		if (input>max) { return max; }
		return input;
	}
}

public class ParticleBat : ParticleAnimated {
	Timer change_dir;

	/// <summary>
	/// Shared by all bats; each constructor sets it to 163.
	/// </summary>
	static int floor;

	public ParticleBat( Material material, int width, int height, TileUVs[] anim = null, float rate = 0 ) : base( material, width, height, anim, rate ) {
		change_dir = new Timer(1,true);
		floor = 163;
		Bounce();
	}

	public override void Update( float deltaTime ) {
		base.Update( deltaTime );

		change_dir.Update(deltaTime);
		if (change_dir.JustExpired()) { Bounce(); }

		//bats can't fly offscreen
		if (this.sprite.x<0 && vel.x<0) { vel.x *= -1; }
		if (this.sprite.y<0 && vel.y<0) { vel.y *= -1; }

		if (this.sprite.x>Main.SCREEN_PX_WIDTH && vel.x>0) { vel.x *= -1; }
		if (this.sprite.y>floor && vel.y>0) {
			vel.y *= -1;
		}
	}

	void Bounce() {
		//bat change direction (frequency, new direction)
		change_dir.Restart(  UnityEngine.Random.Range(0.5f, 6 ) );
		SetVel( UnityEngine.Random.Range(-32f, 32f), UnityEngine.Random.Range(-32f,32f) );
	}
}
