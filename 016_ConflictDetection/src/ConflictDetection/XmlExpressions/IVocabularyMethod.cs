namespace ConflictDetection.XmlExpressions
{
    /// <summary>
    /// A vocabulary check: evaluates one configuration node of its type and renders it as text.
    /// </summary>
    public interface IVocabularyMethod<TResult, TElem>
    {
        TResult Execute(TElem obj);
        string ToString(TElem obj);
    }

    public interface IBoolMethod : IVocabularyMethod<bool, ModuleConfig.BoolType> { }

    public interface IIntMethod : IVocabularyMethod<int, ModuleConfig.IntType> { }

    public interface IStringMethod : IVocabularyMethod<string, ModuleConfig.StringType> { }
}
