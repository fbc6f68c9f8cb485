namespace PecuniaCommunication.Data
{
    /// <summary>
    /// An object that gives the index it is kept under in a <see cref="Set{TKey,TValue}"/>.
    /// </summary>
    public interface IIndexable<T>
    {
        T GetIdx();
    }
}
