namespace Project
{
    /// <summary>
    /// A transition of a state: the symbol and the state it leads to.
    /// </summary>
    class OutRange
    {
        public string Transition { get; private set; }
        public string DestinationState { get; private set; }

        public OutRange(string transition, string destinationState)
        {
            Transition = transition;
            DestinationState = destinationState;
        }
    }
}
