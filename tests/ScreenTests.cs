/*
 * Checks how the window size and the aspect ratio setting choose between standard (360 wide) and
 * widescreen (480 wide) rendering at 270 high, and between pixel-perfect upscaling and stretch
 * fill.
 */
using Xunit;
using BlockType = BlockProperties.Type;

public class ScreenTests
{
	static void AssertMode(bool widescreen, bool pixel_perfect)
	{
		// Tuples let one assertion check the mode flag together with the camera's reference
		// resolution; pixel perfect turns on upscaleRT and turns off stretchFill.
		Assert.Equal((widescreen, widescreen ? 480 : 360, 270), (Main.widescreen, Main.camera.refResolutionX, Main.camera.refResolutionY));
		Assert.Equal((pixel_perfect, pixel_perfect, !pixel_perfect), (Main.pixel_perfect, Main.camera.upscaleRT, Main.camera.stretchFill));
	}

	[Fact]
	public void WindowShapeChoosesModeAndScalingAndResizeRerunsIt()
	{
		// 4:3 at 4x: standard, pixel perfect, with the four side columns walled off in the level
		string folder = GameRun.NewFolder();
		string log = GameRun.Play(folder, "screen 1440 1080", GameRun.TO_MENU);
		Assert.Contains("4:3 mode", log);
		AssertMode(false, true);
		Assert.Equal(BlockType.SOLID, Main.level_data.GetBlock(3, 11));
		Assert.NotEqual(BlockType.SOLID, Main.level_data.GetBlock(4, 11));

		// 16:9 at 1920x1080: widescreen, pixel perfect, open sides; 1280x720 then stretches
		log = GameRun.Play(folder, GameRun.TO_MENU, "screen 1280 720", "frames 2");
		Assert.NotEqual(BlockType.SOLID, Main.level_data.GetBlock(0, 11));
		Assert.Contains("Integer scaling? X: 4, 4\nPixel perfect", log);
		// Splitting on the message gives one more piece than it has occurrences, so this counts
		// exactly two resize messages.
		Assert.Equal(2, log.Split("Window size changed").Length - 1);
		AssertMode(true, false);
	}

	[Fact]
	public void AspectRatioSettingOverridesWindowShape()
	{
		GameRun.Start("aspect ratio = standard\n", "frames 2");
		AssertMode(false, false);
		// A 4:3 window still gives widescreen under this setting, pixel perfect at 1440x1080.
		GameRun.Start("aspect ratio = widescreen\n", "screen 1440 1080", "frames 2");
		AssertMode(true, true);
	}
}
