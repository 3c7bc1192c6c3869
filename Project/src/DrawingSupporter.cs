namespace DrawingSupporter
{
    /// <summary>
    /// A state of the automaton as TSMLtransformer writes it.
    /// </summary>
    public class Vertex
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A transition of the automaton as TSMLtransformer writes it.
    /// </summary>
    public class Edge
    {
        public Vertex Source { get; set; }
        public Vertex Target { get; set; }
        public string Transition { get; set; }
    }
}
