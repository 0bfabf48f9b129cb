/*
 * Springs drawn and animated on the playfield, each with its own material and a collision
 * rectangle placed at its position. Spring_Animate plays a frame animation, while Spring_Bounce
 * squashes and stretches one tileset tile; Animate triggers the effect and Update advances it.
 */
using UnityEngine;

public abstract class Spring {
   public SpriteTransform sprite;
   protected Material material;
   public CollisionRect collision_rect;
   public Spring(Texture tex, int x, int y) {
      // Each spring copies Main.pixel_material, so Destroy must free that copy as well as the
      // sprite.
      material = new Material(Main.pixel_material);
      material.SetTexture("_BaseMap", tex);
      sprite = new SpriteTransform(material, 16, 16, false);
      sprite.x = x;
      sprite.y = y;
      collision_rect = new CollisionRect(0, 6, 15, 15);
      collision_rect.SetPos(x, y);
   }
   public abstract void Update(float deltaTime);
   public abstract void Animate();

   public void Destroy() {
      sprite.Destroy();
      Object.Destroy(material);
   }

   public void Render() {
      sprite.Render();
   }
}

public class Spring_Animate : Spring {
   private Animator animator;
   public Spring_Animate(Texture tex, TextAsset anims_txt, int x, int y) : base(tex, x, y) {
      sprite.SetSize(16, 32);
      sprite.Offset(0, -17);
      animator = new Animator(sprite, new Anims(tex.width, tex.height, new SettingsDatabase(anims_txt)), 12);
   }

   public override void Update(float deltaTime) {
      animator.Update(deltaTime);
   }

   public override void Animate() {
      animator.PlayOnce("spring", "idle");
   }
}

public class Spring_Bounce : Spring {

   private static float bounce_strength = 0.5f;
   private static float bounce_frequency = 27.0f;
   private Timer timer;
   private Vector2 work_scale;
   private float work_sin;
   public Spring_Bounce(Texture tex, TileUVs tile_uvs, int x, int y) : base(tex, x, y) {
      sprite.SetFrame(tile_uvs);
      sprite.Offset(-8, -17);
      sprite.x += Main.TILE_SIZE_PX_HALF;
      sprite.y += Main.TILE_SIZE_PX;
      sprite.SetScale(1, 1);
      timer = new Timer(1.0f);
      timer.Stop();
   }

   public override void Update(float deltaTime) {
      if (timer.Running() == false)
         return;
      timer.Update(deltaTime);
      // Decaying sine: at a timer percentage of 0.5, work_sin is 0.5*0.5*sin(13.5), about 0.20,
      // giving scale (1.20, 0.80); at a percentage of 1 the amplitude is 0.
      work_sin = bounce_strength * (1.0f - timer.GetPercentage()) *  Mathf.Sin(bounce_frequency * timer.GetPercentage());
      work_scale.y = 1.0f - work_sin;
      work_scale.x = 1.0f + work_sin;
      sprite.SetScale(work_scale.x, work_scale.y);
      // Sets the exact rest scale once the timer expires.
      if (timer.Expired()) {
         sprite.SetScale(1.0f, 1.0f);
      }
   }

   public override void Animate() {
      timer.Restart();
   }
}
