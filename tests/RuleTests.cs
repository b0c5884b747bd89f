using Core.ToolKits;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The rules the jobs rest on, through the game's own classes.
/// </summary>
public class RuleTests
{
    [Fact]
    public void Probability_GrowsAfterMissesAndIsCapped()
    {
        UnityEngine.Random.InitState(7);
        var chance = new Probability(0.1f);
        var hits = 0;
        for (var i = 0; i < 20000; i++)
        {
            if (chance.IsTrigger()) hits++;
        }
        // Misses raise the chance by 1% of the base each, up to 20 steps (0.12 at most).
        var rate = hits / 20000f;
        Assert.InRange(rate, 0.101f, 0.12f);
        Assert.True(new Probability(1f).IsTrigger());
    }
}
