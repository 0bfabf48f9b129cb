using System.IO;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartLoadsAssetsShowsLogoAndFadesIntoMenuWithDemoNotes()
	{
		string folder = GameRun.NewFolder();
		string log = GameRun.Play(folder, GameRun.TO_MENU);
		Assert.Contains("AssetLoader: loaded", log);
		Assert.DoesNotContain("ERROR", log);
		Assert.True(log.IndexOf("Logo: showing logo") < log.IndexOf("LOGO -> MENU"));
		Assert.Contains("MainMenu fade done", log);
		// The demo notes open as a popup that pauses the menu; Return closes it.
		Assert.True(Main.paused);
		GameRun.Play(folder, GameRun.TO_MENU, "press Return", "frames 5");
		Assert.False(Main.paused);
		GameRun.Play(folder, GameRun.TO_MENU, "press Escape", "frames 5");
		Assert.False(Main.paused);
	}
}
