/*
 * Scrolls a stack of repeating background layers sideways, each at its own speed. Each layer is
 * drawn as two copies, the second one tiles_x further right. Update keeps the first copy inside
 * [-tiles_x, 0), so the second copy always covers the gap. Every index must be filled through Add
 * before Update, Render or Destroy is called.
 */
using UnityEngine;

public class ParallaxBitmap {
	public Vector3 mesh_pos;

	int total_layers;
	Bitmap[] layers;
	Bitmap[] layers2;
	
	Vector2[] movement;
	
	Material material;

	public ParallaxBitmap(Material material, int total_layers) {
		mesh_pos = new Vector3(0,0,0);
		this.total_layers = total_layers;
		layers  = new Bitmap[ total_layers ];
		layers2 = new Bitmap[ total_layers ];
		this.movement = new Vector2[ total_layers ];
		this.material = material;
	}
	
	public void Add( int index, Texture tex, Vector2 move ) {
		Bitmap layer = InitBitmap( tex, index );
		Bitmap layer2 = InitBitmap( tex, index );
		// The second copy starts one tiles_x to the right of the first.
		layer2.mesh_pos.x += layer2.tiles_x;
		
		layers[index] = layer;
		layers2[index] = layer2;
		movement[index] = move;
	}
	
	Bitmap InitBitmap( Texture tex, int index ) { 
		Bitmap bmp = new Bitmap( material, tex );
		bmp.mesh_pos = this.mesh_pos;
		// Higher indices get smaller layer values, 0.1 apart; e.g. index 3 sits at PARALLAX_LAYER
		// - 0.3.
		bmp.SetLayer( Main.PARALLAX_LAYER-(index/10f) );

		return bmp;
	}
	
	public void Update( float deltaTime ) {
		for (int i=0; i<total_layers; i++) {
			layers[i].mesh_pos.x  += movement[i].x * deltaTime;
			
			// Example with tiles_x 2: x of -2.1 becomes -0.1, and x of 0.05 becomes -1.95.
			if ((layers[i].mesh_pos.x) < -1*layers[i].tiles_x) {
				 layers[i].mesh_pos.x += layers[i].tiles_x;
			} else if (layers[i].mesh_pos.x>= 0) {
				 layers[i].mesh_pos.x -= layers[i].tiles_x;
			}
			
			layers2[i].mesh_pos.x = layers[i].mesh_pos.x + layers[i].tiles_x;
		}
	}
	
	public void Render() {
		for (int i=0; i<total_layers; i++) {
			layers[i].Render();
			layers2[i].Render();
		}
	}
	
	public void Destroy() {
		for (int i=0; i<total_layers; i++) {
			layers[i].Destroy();
			layers2[i].Destroy();
		}
	}

}
