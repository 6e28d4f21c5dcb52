namespace sydeTix.TranslationBase
{
    /// <summary>
    /// A translator of engine events: TranslatorManager calls its public one-parameter Convert methods.
    /// </summary>
    public interface ITranslator
    {
    }
}
