namespace PecuniaCommunication.Data
{
    /// <summary>
    /// Three values that a derived class may set (XmlSerializer needs the default constructor).
    /// </summary>
    public class Tuple<T0, T1, T2>
    {
        public Tuple()
        {
        }

        public Tuple(T0 v0, T1 v1, T2 v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
        }

        public T0 V0 { get; protected set; }

        public T1 V1 { get; protected set; }

        public T2 V2 { get; protected set; }
    }
}
