using Xunit;

// Game state is static (Scene, data, PlayerPrefs, wallet): the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Game")]
public class GameCollection
{
}
