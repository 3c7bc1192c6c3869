// Replacement for QuickGraph 3.6, which no package registry here serves: the graph types the
// program calls, handed on to the served QuikGraph 2.5.0.
namespace QuickGraph
{
    public class TaggedEdge<TVertex, TTag> : QuikGraph.TaggedEdge<TVertex, TTag>
    {
        public TaggedEdge(TVertex source, TVertex target, TTag tag)
            : base(source, target, tag)
        {
        }
    }

    public class AdjacencyGraph<TVertex, TEdge> : QuikGraph.AdjacencyGraph<TVertex, TEdge>
        where TEdge : QuikGraph.IEdge<TVertex>
    {
        /// <summary>
        /// Adds an endpoint that is not in the graph yet before the edge, as QuickGraph let it.
        /// </summary>
        public override bool AddEdge(TEdge edge)
        {
            if (!ContainsVertex(edge.Source))
                AddVertex(edge.Source);
            if (!ContainsVertex(edge.Target))
                AddVertex(edge.Target);
            return base.AddEdge(edge);
        }
    }
}
