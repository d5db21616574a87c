using UnityEngine;
using Xunit;

public class StartUpTests : GameTest
{
	[Fact]
	public void StartUpReachesTheStartScreenThroughTheTalkwebAnswer()
	{
		Game game = StartGame();
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Assert.Empty(EngineLoop.Exceptions);
	}
}
