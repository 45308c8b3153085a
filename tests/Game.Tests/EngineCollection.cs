/*
 * Puts the engine tests in one collection that never runs in parallel.
 */
using Xunit;

[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection {}
