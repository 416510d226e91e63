using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Job 1's ground: the start (LoadingScene loads PlayScene) through the start's own scene registration.</summary>
[Collection("game")]
public class StartTests
{
	[Fact]
	public void LoadingSceneLoadsPlaySceneAfterItsDelay()
	{
		Commands game = TestGame.Start();
		Assert.Equal("LoadingScene", Engine.CurrentScene);
		game.Run("wait 0.5");
		Assert.Equal("PlayScene", Engine.CurrentScene);
		Assert.NotNull(Object.FindObjectOfType<InstanceController>());
		Assert.Null(Object.FindObjectOfType<LoadingScene>());
	}
}
