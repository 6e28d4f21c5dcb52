namespace sydeTix.Tests
{
}
