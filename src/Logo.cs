using UnityEngine;

/// <summary>
/// First screen: shows the logo in the middle of the screen for a few seconds once the fade in
/// is done, then moves on to the main menu.
/// </summary>
public class Logo : State
{
	private const float SHOW_SECONDS = 2f;

	private AssetLoader asset_loader;
	private BitmapPx logo;
	private Sequence sequence;

	public Logo( StateManager state_manager, State.LoadDone callback) : base( state_manager, callback)
	{
		// Stage 0 holds the logo; stage 1 changes to the menu and waits (-1) for good.
		sequence = new Sequence();
		sequence.AddStage( SHOW_SECONDS, 0, () => Debug.Log( "Logo: showing logo"));
		sequence.AddStage( -1, 1, () => this.state_manager.ChangeState( StateManager.Type.MENU));

		asset_loader = new AssetLoader( AssetsLoaded);
		asset_loader.Load<Texture>( "Assets/logo.png", "logo");
		asset_loader.Start();
	}

	private void AssetsLoaded()
	{
		logo = new BitmapPx( asset_loader.Get<Texture>( "logo"), BitmapPx.Align.CENTER);
		logo.CenterScreen();
		logo.SetLayer( Main.BG_TILES_LAYER);
		load_done();
	}

	public override void FadeDone()
	{
		sequence.Start();
	}

	public override void Update( float deltaTime)
	{
		sequence.Update( deltaTime);
	}

	public override void Render()
	{
		if ( logo != null)
		{
			logo.Render();
		}
	}

	public override void ProcessInput()
	{
	}

	public override void Destroy()
	{
		// With "gameplay test" set the logo is replaced before its texture has loaded.
		if ( logo != null)
		{
			logo.Destroy();
		}
		asset_loader.Destroy();
	}
}
