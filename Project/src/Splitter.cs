namespace Project
{
    /// <summary>
    /// A queued (symbol, equivalence class) pair that may split the classes of the partition.
    /// </summary>
    class Splitter
    {
        public string Symbol { get; private set; }
        public int EquivalenceClass { get; private set; }

        public Splitter(string symbol, int equivalenceClass)
        {
            Symbol = symbol;
            EquivalenceClass = equivalenceClass;
        }
    }
}
