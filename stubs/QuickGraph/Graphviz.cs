// Replacement for the Graphviz part of QuickGraph 3.6, which no package registry here serves:
// GraphvizAlgorithm writes real DOT text from what the format handlers set and hands it to an
// IDotEngine. Only the members the program calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using QuickGraph.Graphviz.Dot;

namespace QuickGraph.Graphviz
{
    public interface IDotEngine
    {
        string Run(GraphvizImageType imageType, string dot, string outputFileName);
    }

    public class FormatVertexEventArgs<TVertex> : EventArgs
    {
        public FormatVertexEventArgs(TVertex vertex, GraphvizVertex vertexFormatter)
        {
            Vertex = vertex;
            VertexFormatter = vertexFormatter;
        }

        public TVertex Vertex { get; private set; }
        public GraphvizVertex VertexFormatter { get; private set; }
    }

    public class FormatEdgeEventArgs<TVertex, TEdge> : EventArgs
    {
        public FormatEdgeEventArgs(TEdge edge, GraphvizEdge edgeFormatter)
        {
            Edge = edge;
            EdgeFormatter = edgeFormatter;
        }

        public TEdge Edge { get; private set; }
        public GraphvizEdge EdgeFormatter { get; private set; }
    }

    public delegate void FormatVertexEventHandler<TVertex>(object sender, FormatVertexEventArgs<TVertex> e);

    public delegate void FormatEdgeAction<TVertex, TEdge>(object sender, FormatEdgeEventArgs<TVertex, TEdge> e);

    public class GraphvizAlgorithm<TVertex, TEdge> where TEdge : QuikGraph.IEdge<TVertex>
    {
        private readonly QuikGraph.IVertexAndEdgeListGraph<TVertex, TEdge> graph;

        public GraphvizAlgorithm(QuikGraph.IVertexAndEdgeListGraph<TVertex, TEdge> graph)
        {
            this.graph = graph;
        }

        public event FormatVertexEventHandler<TVertex> FormatVertex;
        public event FormatEdgeAction<TVertex, TEdge> FormatEdge;

        /// <summary>
        /// Writes the graph as DOT, vertices numbered in their order, and passes the text to the
        /// engine. Returns what the engine returns.
        /// </summary>
        public string Generate(IDotEngine dot, string outputFileName)
        {
            StringBuilder text = new StringBuilder("digraph G {\n");
            Dictionary<TVertex, int> ids = new Dictionary<TVertex, int>();
            foreach (TVertex vertex in graph.Vertices)
            {
                ids.Add(vertex, ids.Count);
                FormatVertexEventArgs<TVertex> args = new FormatVertexEventArgs<TVertex>(vertex, new GraphvizVertex());
                if (FormatVertex != null)
                    FormatVertex(this, args);
                text.AppendFormat("{0} [{1}];\n", ids[vertex], args.VertexFormatter);
            }
            foreach (TEdge edge in graph.Edges)
            {
                FormatEdgeEventArgs<TVertex, TEdge> args = new FormatEdgeEventArgs<TVertex, TEdge>(edge, new GraphvizEdge());
                if (FormatEdge != null)
                    FormatEdge(this, args);
                text.AppendFormat("{0} -> {1} [{2}];\n", ids[edge.Source], ids[edge.Target], args.EdgeFormatter);
            }
            text.Append("}\n");
            // This stub always asks for PNG; QuickGraph takes the type from the algorithm's
            // ImageType property, which is PNG unless set.
            return dot.Run(GraphvizImageType.Png, text.ToString(), outputFileName);
        }
    }
}

namespace QuickGraph.Graphviz.Dot
{
    public enum GraphvizImageType { Png }

    public enum GraphvizVertexShape { Circle, DoubleCircle }

    public enum GraphvizVertexStyle { Bold }

    public class GraphvizColor
    {
        public static readonly GraphvizColor Black = new GraphvizColor(0x00, 0x00, 0x00);
        public static readonly GraphvizColor LightYellow = new GraphvizColor(0xFF, 0xFF, 0xE0);

        private readonly byte r, g, b;

        public GraphvizColor(byte r, byte g, byte b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", r, g, b);
        }
    }

    public class GraphvizFont
    {
        public GraphvizFont(string name, float sizeInPoints)
        {
            Name = name;
            SizeInPoints = sizeInPoints;
        }

        public string Name { get; private set; }
        public float SizeInPoints { get; private set; }
    }

    public class GraphvizEdgeLabel
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// Builds a DOT attribute list of the values that are set, strings quoted and escaped.
    /// </summary>
    internal class DotAttributes
    {
        private readonly List<string> attributes = new List<string>();

        public DotAttributes Add(string name, object value)
        {
            if (value is string)
                attributes.Add(name + "=\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
            else if (value is GraphvizColor)
                Add(name, value.ToString());
            else if (value is Enum)
                attributes.Add(name + "=" + value.ToString().ToLowerInvariant());
            else if (value != null)
                attributes.Add(name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture));
            return this;
        }

        public DotAttributes AddFont(GraphvizFont font)
        {
            return font == null ? this : Add("fontname", font.Name).Add("fontsize", font.SizeInPoints);
        }

        public override string ToString()
        {
            return string.Join(", ", attributes);
        }
    }

    public class GraphvizVertex
    {
        public string Label { get; set; }
        public GraphvizVertexShape? Shape { get; set; }
        public GraphvizColor StrokeColor { get; set; }
        public GraphvizColor FillColor { get; set; }
        public GraphvizVertexStyle? Style { get; set; }
        public GraphvizFont Font { get; set; }

        public override string ToString()
        {
            return new DotAttributes().Add("label", Label).Add("shape", Shape).Add("color", StrokeColor)
                .Add("fillcolor", FillColor).Add("style", Style).AddFont(Font).ToString();
        }
    }

    public class GraphvizEdge
    {
        public GraphvizEdgeLabel Label { get; set; }
        public GraphvizFont Font { get; set; }
        public GraphvizColor FontGraphvizColor { get; set; }
        public GraphvizColor StrokeGraphvizColor { get; set; }

        public override string ToString()
        {
            return new DotAttributes().Add("label", Label == null ? null : Label.Value).AddFont(Font)
                .Add("fontcolor", FontGraphvizColor).Add("color", StrokeGraphvizColor).ToString();
        }
    }
}
