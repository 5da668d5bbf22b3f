using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PartTests
{
	readonly StringWriter output = new StringWriter();
	
	public PartTests()
	{
		Console.SetOut(output);
		Engine.Reset();
	}
	
	[Fact]
	public void J16_MinePushesABodyUpAndExplodesUnderItsRoot()
	{
		GameObject explosion = Engine.Prefab(new GameObject("Explosion"));
		GameObject mine = new GameObject("Mine");
		mine.transform.position = new Vector3(20, 0, 0);
		mine.AddComponent<MineController>()._Explosion = explosion;
		GameObject bike = new GameObject("Bike");
		GameObject body = new GameObject("Body");
		body.transform.parent = bike.transform;
		Rigidbody rigidbody = body.AddComponent<Rigidbody>();
		GameObject wall = new GameObject("Wall");
		
		mine.SendMessage("OnTriggerEnter", wall.AddComponent<Collider>());
		Engine.Step();
		Assert.True(mine);
		Assert.Null(GameObject.Find("Explosion(Clone)"));
		
		mine.SendMessage("OnTriggerEnter", body.AddComponent<Collider>());
		Assert.True(rigidbody.velocity.y > 0);
		GameObject copy = GameObject.Find("Explosion(Clone)");
		Assert.Equal(new Vector3(20, 1, 0), copy.transform.position);
		Assert.Same(bike.transform, copy.transform.parent);
		Engine.Step();
		Assert.False(mine);
	}
	
	[Fact]
	public void J17_EachStoreButtonOpensItsOwnListing()
	{
		foreach (MoreGamesButton.Platforms platform in Enum.GetValues<MoreGamesButton.Platforms>())
		{
			new GameObject(platform.ToString()).AddComponent<MoreGamesButton>().Platform = platform;
			GameObject.Find(platform.ToString()).SendMessage("OpenStore");
		}
		Assert.Equal(5, new System.Collections.Generic.HashSet<string>(output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)).Count);
		Assert.All(output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries), line => Assert.StartsWith("open URL: ", line));
	}
}
