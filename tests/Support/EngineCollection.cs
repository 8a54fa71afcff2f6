using Xunit;

namespace Tests.Support
{
    /// <summary>
    /// The engine is a process-wide singleton: every test that starts it runs in this collection,
    /// one at a time.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }
}
