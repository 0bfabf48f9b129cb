/*
 * Simulates a falling, bouncing particle against the level's solid pixels, with positive y
 * pointing down. Gravity pulls it until it settles; ground friction then slows it, and once it is
 * nearly still ComeToRest deactivates it and may paste its frame into the background. While moving
 * it can drop blood trail spots through the particle manager, and with a three-frame animation it
 * picks a frame from its vertical speed. Update applies forces, caps speed, resolves collision and
 * then moves.
 */
using System;
using UnityEngine;

public class ParticlePhysics : Particle{
	bool on_ground=false; //if we've come to rest
	bool in_water=false;
	BlockProperties.Type cur_block;

	TileUVs[] anim;

	//blood particle
	static float rotate_threshold = 20;
	/// <summary>
	/// Fires every 0.05 s; the constructor stops it when trail is false.
	/// </summary>
	Timer blood_trail_rate;
	int blood_trail_start_frame=1;

	//physics constants
	float gravity = 300;
	static float friction = 50;
	static float water_friction = 100;
	/// <summary>
	/// Each bounce reverses the affected velocity and halves it.
	/// </summary>
	static float bounce_loss_percent = 0.5f;
	/// <summary>
	/// A downward speed below this when hitting a floor settles the particle instead of bouncing
	/// it.
	/// </summary>
	static float min_y_movement = 11;
	static float max_speed = 100;
	static float water_velocity = 15;

	Material material;
	string texture_property;

	bool animate;
	bool paste;

	public ParticlePhysics( Material material, int width, int height, TileUVs[] anim, bool paste=true, bool trail=true ) : base( material, width, height ) {
		this.paste = paste;
		this.anim = anim;

		blood_trail_rate = new Timer( 0.05f, true );
		if (!trail) {
			blood_trail_rate.Stop();
		}

		sprite.SetFrame( anim[0] );

		this.material = material;
		texture_property = "_BaseMap";
		if (!material.HasProperty( texture_property )) { texture_property = "_MainTex"; } //support for both rendering pipelines :)

		//particles with arrays of 3 images get a little recognition and animation :)
		animate = anim.Length==3;
	}

	public override void Update( float deltaTime ) {
		//deal with gravity and floor
		if (!on_ground) {
			vel.y += gravity*deltaTime;
		} else {
			// Friction pulls vel.x toward zero. E.g. friction 50 and deltaTime 0.02 give a step of
			// 1, so vel.x 0.8 becomes -0.2, which is below the step and triggers ComeToRest.
			vel.x -= vel.x > 0 ? friction*deltaTime : -friction*deltaTime;
			if (Mathf.Abs(vel.x) < friction*deltaTime) {
				ComeToRest();
			}

			// The particle falls again once the pixel 4 below it stops being solid.
			if (!Main.level_data.IsSolidPixel( sprite.x, sprite.y+4 ) ) {
				on_ground = false;
			}
		}

		if (in_water) {
			if (Mathf.Abs(vel.x) > water_friction*deltaTime) {
				vel.x -= vel.x > 0 ? water_friction*deltaTime : -water_friction*deltaTime;
			}

			if (!on_ground)
			if (vel.y > water_velocity ) {
				vel.y = water_velocity;
			}
		}
		
		//cap velocity
		if (Mathf.Abs(vel.x) > max_speed) {
			vel.x = max_speed*Mathf.Sign( vel.x );
		}
		if (Mathf.Abs(vel.y) > max_speed) {
			vel.y = max_speed*Mathf.Sign( vel.y );
		}
		
		// Collision adjusts vel before it is applied to pos below.
		Collision( deltaTime );
		
		pos.x += (vel.x * deltaTime);
		pos.y += (vel.y * deltaTime);
		
		sprite.x = (int)pos.x;
		sprite.y = (int)pos.y;

		if (animate) {
			UpdateAnim( deltaTime );
		}

		this.blood_trail_rate.Update( deltaTime );
		if (this.blood_trail_rate.JustExpired()) {
			Main.particle_manager.CreateBloodTrailSpot( sprite.x, sprite.y, blood_trail_start_frame );
		}

		//kill if we reach the darkness
		if ( sprite.x < 0 || sprite.x > Main.SCREEN_PX_WIDTH || sprite.y < -80 || sprite.y > Main.SCREEN_PX_HEIGHT ) {
			this.active = false;
		}
	}

	Vector2 vel_next_frame;
	BlockProperties.Type collided_block;
	void Collision( float deltaTime ) {
		vel_next_frame = vel*deltaTime;
		// Only the single pixel the particle would reach next frame is tested.
		collided_block = Main.level_data.GetBlockAtPixel( (int)(pos.x+vel_next_frame.x), (int)(pos.y+vel_next_frame.y) );

		in_water = Main.block_properties.GetProperty( collided_block, BlockProperties.Property.WATER );

		if (!Main.block_properties.GetProperty( collided_block, BlockProperties.Property.SOLID )) {
			return;
		}
		
		bool bounce_x, bounce_y;
		// bounce_x is true when moving along y alone stays clear, meaning the x motion caused the
		// hit; bounce_y works the same way for y.
		bounce_x = !Main.level_data.IsSolidPixel( (int)pos.x, (int)(pos.y+vel_next_frame.y) );
		bounce_y = !Main.level_data.IsSolidPixel( (int)(pos.x+vel_next_frame.x), (int)pos.y );
		
		if (!bounce_x && !bounce_y) {
			// Both single-axis moves are blocked, so direction decides: a falling particle
			// reverses x, any other reverses y.
			if (vel.y>0) { //sloped tile corner
				bounce_x = true;
			} else {
				bounce_y = true;
			}
		}
		
		if (bounce_x) {
			//bounce horizontally
			vel.x *= -1;
			vel.x *= bounce_loss_percent;
		}

		if (bounce_y) {
			// Example: a fall at 40 bounces to -20; a later landing at 8, below 11, sets on_ground
			// and stops vertical motion.
			if (vel.y>0 && (Mathf.Abs(vel.y))<min_y_movement) {
				//come to rest horizontally
				on_ground = true;
				vel.y = 0;
			} else {
				//bounce vertically
				vel.y *= -1;
				vel.y *= bounce_loss_percent;
			}
		}
	}

	void ComeToRest() {
		// Reset marks the particle inactive, so it stops after the paste.
		Reset();
		Texture2D tex = (Texture2D)material.GetTexture( texture_property );

		//paste a static blood sprite to the background texture
		if (paste) {
			Main.gib_paste.Paste( tex, anim[blood_trail_start_frame], sprite );
		}
	}

	void UpdateAnim( float deltaTime ) {
		//update the particle animation
		if (vel.x<0) {
			sprite.Flip( Sprite.FlipDir.HOR );
		} else if (vel.x>0) {
			sprite.Flip( Sprite.FlipDir.NONE );
		}

		// Rising faster than 20 uses frame 0, speeds within ±20 use frame 1, and falling faster
		// than 20 uses frame 2.
		if (vel.y < -rotate_threshold) {
			sprite.SetFrame( anim[0] );
		}

		if (vel.y >= -rotate_threshold &&  vel.y <= rotate_threshold) {
			sprite.SetFrame( anim[1] );
		}

		if (vel.y > rotate_threshold) {
			sprite.SetFrame( anim[2] );
		}
	}

	/// <summary>
	/// size indexes anim directly, and is also the frame used for trail spots and the paste on
	/// rest.
	/// </summary>
	public void SetBloodSize( int size ) {
		sprite.SetFrame( anim[size] );
		this.blood_trail_start_frame = size;
	}

	public void SetGravity( float grav ) {
		gravity = grav;
	}

	//returns the particle to a default state
	public override void Reset () {
		base.Reset();
		on_ground = false;
	}
}
