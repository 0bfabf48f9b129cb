/*
 * Owns every particle effect. It loads an animation database and texture, preallocates fixed-size
 * pools of each particle type, and exposes Create methods that take particles from those pools and
 * set their motion. Each pool made through GetPool is registered in pools, which Update, Render,
 * Reset and Destroy walk in order. Leaves and both kinds of snow share the one animated pool.
 * Turning trails off also starts a two-second timer, after which the animated pool is cleared once
 * until Reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleManager {
	Anims anims;
	Material material;

	/// <summary>
	/// Holds every pool created through GetPool, so the per-frame and teardown loops reach them
	/// all.
	/// </summary>
	List<IManagable> pools;
	ParticlePool<ParticleAnimated> animated_pool;
	ParticlePool<ParticleOneShot> dust_pool;

	ParticlePool<ParticleOneShot> blood_pool;

	ParticlePool<ParticlePhysics> blood_gib_pool;
	ParticlePool<ParticlePhysics> lolly_pool;

	ParticlePool<ParticleBat> bat_pool;

	Timer slowdown_timer;

	bool leaves=true;
	/// <summary>
	/// When false, blood trail spots are skipped and the slowdown timer runs.
	/// </summary>
	public bool trails=true;

	public ParticleManager( TextAsset data, Texture tex ) {
		pools = new List<IManagable>();

		// A copy of the shared sprite material, so setting its texture leaves the original
		// untouched; Destroy frees the copy.
		material = new Material( Main.sprite_material );
		material.SetTexture( "_BaseMap", tex );

		SettingsDatabase db = new SettingsDatabase( data );

		anims = new Anims( tex.width, tex.height, db );

		//Leaves !
		Vector2Int leaf_size = db.GetVector2Int( "leaf", "size" );
		TileUVs[] leaf_uvs = anims.GetAnim( "leaf" );
		animated_pool = GetPool<ParticleAnimated>();
		// Leaves and snow are all drawn from these 100 particles.
		for (int i=0; i<100; i++) {
			animated_pool.Add( new ParticleAnimated( material, leaf_size.x, leaf_size.y, leaf_uvs, 0.1f ) ); 
		}
		animated_pool.FinishAdd();

		//Footstep dust !
		TileUVs[] dust_uvs = anims.GetAnim( "dust" );
		Vector2Int dust_size = db.GetVector2Int( "dust", "size" );
		dust_pool = GetPool<ParticleOneShot>();
		for (int i=0; i<50; i++) {
			ParticleOneShot dust = new ParticleOneShot( material, dust_size.x, dust_size.y, dust_uvs, 0.15f );
			dust.SetLayer( Main.FG_EFFECTS_LAYER );
			dust_pool.Add( dust );
		}
		dust_pool.FinishAdd();

		//Blood Trails
		TileUVs[] blood_uvs = anims.GetAnim( "blood" );
		Vector2Int blood_size = db.GetVector2Int( "blood", "size" );
		blood_pool = GetPool<ParticleOneShot>();
		// This is the largest pool, since each moving gib spawns a trail spot every 0.05 s.
		for (int i=0; i<1000; i++) {
			ParticleOneShot blood = new ParticleOneShot( material, blood_size.x, blood_size.y, blood_uvs, 0.15f );
			blood.SetLayer( Main.SPRITES_LAYER );
			blood_pool.Add( blood );
		}
		blood_pool.FinishAdd();
		blood_pool.report = true;

		//Blood explosions
		TileUVs[] blood_gibs_uvs = anims.GetAnim( "blood" );
		Vector2Int blood_gibs_size = db.GetVector2Int( "blood", "size" );
		blood_gib_pool = GetPool<ParticlePhysics>();
		for (int i=0; i<50; i++) {
			ParticlePhysics blood_gib = new ParticlePhysics( material, blood_gibs_size.x, blood_gibs_size.y, blood_gibs_uvs );
			blood_gib.SetLayer( Main.SPRITES_LAYER );
			blood_gib_pool.Add( blood_gib );
		}
		blood_gib_pool.FinishAdd();

		//Lolly Explosion
		Vector2Int lolly_size = db.GetVector2Int( "lolly1", "size" );
		lolly_pool = GetPool<ParticlePhysics>();
		for (int i=0; i<200; i++) {
			// i%6 cycles through lolly1 to lolly6. The last two arguments keep pasting on rest but
			// turn off blood trails.
			int index = i%6;
			ParticlePhysics lolly = new ParticlePhysics( material, lolly_size.x, lolly_size.y, anims.GetAnim( "lolly"+(index+1) ), true, false );
			lolly.SetLayer( Main.SPRITES_LAYER );
			// Far lower than ParticlePhysics' default gravity of 300.
			lolly.SetGravity( 100 );
			lolly_pool.Add( lolly );
		}
		lolly_pool.FinishAdd();

		//Bat
		Vector2Int bat_size = db.GetVector2Int( "bat", "size" ); //assume all bats are this size
		TileUVs[] bat_uvs = anims.GetAnim( "bat" );
		bat_pool = GetPool<ParticleBat>();
		for (int i=0; i<20; i++) {
			ParticleBat bat = new ParticleBat( material, bat_size.x, bat_size.y, bat_uvs, 0.05f );
			bat.SetLayer( Main.BG_EFFECTS_LAYER );
			bat_pool.Add( bat );
		}
		bat_pool.FinishAdd();


		// Stopped at start; Update starts it only once trails are off.
		slowdown_timer = new Timer( 2, false );
		slowdown_timer.Stop();
	}

	public void Destroy() {
		//It's maybe possible that these need to be freed
		GameObject.Destroy( material );
		foreach (IManagable pool in pools) {
			pool.Destroy();
		}
	}

	/// <summary>
	/// Returns a new pool that is already registered for update, render, reset and destroy.
	/// </summary>
	public ParticlePool<T> GetPool<T>() where T : Particle {
		ParticlePool<T> pool = new ParticlePool<T>();
		pools.Add( pool );
		return pool;
	}

	public void Update( float deltaTime ) {
		for (int i=0; i<pools.Count; i++) {
			pools[i].Update( deltaTime );
		}

		// Example: trails goes false and the timer starts. If trails stays false for 2 s, the
		// animated pool is reset and leaves becomes false, so later expiries do nothing until
		// Reset. Any frame with trails true resets the timer.
		if (!trails && !slowdown_timer.Running() ) {
			slowdown_timer.Start();
		}
		slowdown_timer.Update(deltaTime);
		if (trails) {
			slowdown_timer.Reset();
		}

		if (slowdown_timer.JustExpired() && leaves) {
			animated_pool.Reset();
			leaves=false;
		}
	}

	public void Render() {
		for (int i=0;i<pools.Count; i++) {
			pools[i].Render();
		}
	}

	public void CreateDustPuff( int x, int y ) {
		for (int i=0; i<4; i++) {
			ParticleOneShot dust = dust_pool.Get();
			// Negative y moves up, since ParticlePhysics' gravity acts along positive y; the puffs
			// spread ±4 px around x.
			dust.SetVel( 0, UnityEngine.Random.Range(-0.5f, -7) );
			dust.SetPos( UnityEngine.Random.Range( x-4, x+4 ), y );
			dust.SetRate( UnityEngine.Random.Range(0.1f, 0.2f) );
		}
	}

	public void CreateBloodExplosion( int x, int y ) {
		// Six gibs, with i%3 giving sizes 0, 1 and 2 twice each.
		for (int i=0; i<6; i++) {
			ParticlePhysics blood = blood_gib_pool.Get();
			blood.SetPos( x, y );
			blood.SetVel( UnityEngine.Random.Range(-100,100), UnityEngine.Random.Range(-100,100) );
			blood.SetBloodSize( i%3 ); //each of the 3 sizes => 2 bits
		}
	}

	public void CreateLollyExplosion( int x, int y ) {
		for (int i=0; i<12; i++) {
			ParticlePhysics lolly = lolly_pool.Get();
			lolly.SetPos( x, y );
			// Vertical speed is limited to -100..0, so every lolly starts moving up or level.
			lolly.SetVel( UnityEngine.Random.Range(-100,100), UnityEngine.Random.Range(-100,0) );
		}
	}

	public void CreateBloodTrailSpot( int x, int y, int start_frame=0 ) {
		// Returns early while trails is off.
		if (!trails) { return; }
		ParticleOneShot blood = blood_pool.Get();
		blood.SetPos( x, y );
		blood.SetFrame( start_frame );
	}

	public void CreateLeaves( int amount ) {
		TileUVs[] leaf_anim = anims.GetAnim( "leaf" );
		for (int i=0; i<amount; i++) {
			ParticleAnimated leaf = animated_pool.Get();
			leaf.SetRate( UnityEngine.Random.Range(0.09f, 0.12f) );
			leaf.SetPos( UnityEngine.Random.Range( 0,Main.SCREEN_PX_WIDTH ), UnityEngine.Random.Range(0,Main.SCREEN_PX_HEIGHT) );
			
			float xvel = UnityEngine.Random.Range( -15, 15 );
			leaf.SetVel( xvel, UnityEngine.Random.Range(3,15) );
			
			// Leaves moving left are mirrored to face their direction.
			if (xvel<0) {
				leaf.sprite.Flip( Sprite.FlipDir.HOR );
			} else {
				leaf.sprite.Flip( Sprite.FlipDir.NONE );
			}
			
			leaf.SetAnim( leaf_anim );
			leaf.RandomFrame();
		}
	}

	/// <summary>
	/// Background flakes keep the layer ParticleAnimated.Reset gives them. Foreground flakes are
	/// moved to FG_EFFECTS_LAYER, and Reset later moves them back.
	/// </summary>
	public void CreateSnow( int bg_amount=0, int fg_amount=0 ) {
		TileUVs[] snow_big_anim = anims.GetAnim( "snow big" );
		for (int i=0; i<bg_amount; i++) {
			ParticleAnimated snow = animated_pool.Get();
			snow.SetAnim( snow_big_anim );
			//smaller flakes fall slower
			snow.SetRate( UnityEngine.Random.Range(0.05f, 0.1f ) );
			snow.SetPos( UnityEngine.Random.Range( 0,Main.SCREEN_PX_WIDTH ), UnityEngine.Random.Range(0,Main.SCREEN_PX_HEIGHT) );
			snow.SetVel( UnityEngine.Random.Range( -15, 15 ), UnityEngine.Random.Range(10,25) );
			snow.RandomFrame();
		}
		TileUVs[] snow_anim = anims.GetAnim( "snow" );
		for (int i=0; i<fg_amount; i++) {
			ParticleAnimated snow = animated_pool.Get();
			snow.SetAnim( snow_anim );
			snow.SetLayer( Main.FG_EFFECTS_LAYER );
			//smaller flakes fall slower
			snow.SetRate( UnityEngine.Random.Range(0.05f, 0.1f ) );
			snow.SetPos( UnityEngine.Random.Range( 0,Main.SCREEN_PX_WIDTH ), UnityEngine.Random.Range(0,Main.SCREEN_PX_HEIGHT) );
			snow.SetVel( UnityEngine.Random.Range( -15, 15 ), UnityEngine.Random.Range(5,20) );
			snow.RandomFrame();
		}
	}

	public void CreateBat( int x, int y ) {
		ParticleBat bat = bat_pool.Get();
		bat.SetPos( x, y );
		bat.SetRate( UnityEngine.Random.Range(0.05f, 0.03f ) );
	}

	/// <summary>
	/// Also restores leaves, so the slowdown can clear the animated pool again.
	/// </summary>
	public void Reset() {
		foreach (IManagable pool in pools ) {
			pool.Reset();
		}
		leaves = true;
		slowdown_timer.Reset();
	}
}
