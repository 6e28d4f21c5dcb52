namespace sydeTix.EngineDefinitions
{
}
