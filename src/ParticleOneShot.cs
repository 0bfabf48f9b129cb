/*
 * Plays a frame sequence once while moving, then resets itself, which clears its velocity and
 * marks it inactive.
 */
using UnityEngine;

public class ParticleOneShot : Particle{
	Timer anim_timer;
	int cur_frame=0;

	TileUVs[] anim;

	public ParticleOneShot( Material material, int width, int height, TileUVs[] anim, float rate = 0 ) : base(material, width, height ) {
		this.anim = anim;
		this.anim_timer = new Timer( rate, true );
		
		sprite.SetFrame( anim[0] );
	}

	public override void Update( float deltaTime ) {
		base.Update( deltaTime );

		anim_timer.Update( deltaTime );
		// Each expiry shows anim[cur_frame], then advances; with 3 frames, expiries show 0, 1 and
		// 2, and the fourth resets.
		if ( anim_timer.JustExpired() ) {
			if (cur_frame>= anim.Length) {
				Reset();
			} else {
				sprite.SetFrame( anim[cur_frame] );
			}
			cur_frame++;
		}
	}

	//returns the particle to a default state
	public override void Reset () {
		base.Reset();
		cur_frame=0;
	}

	/// <summary>
	/// Lets playback start partway; blood trail spots start at the frame matching their gib's size.
	/// </summary>
	public void SetFrame( int index ) {
		cur_frame = index;
		sprite.SetFrame( anim[index] );
	}

	public void SetRate( float seconds ) {
		anim_timer.Restart( seconds );
	}
}
