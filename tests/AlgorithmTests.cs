using System;
using System.Collections.Generic;
using System.Linq;
using LibGraph;
using Project;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class AlgorithmTests
    {
        /// <summary>
        /// A graph as TSMLtransformer builds it: the start arrow from the empty-named vertex, then
        /// edges written "source tag target".
        /// </summary>
        internal static GraphBuilder Graph(string[] finalStates, params string[] edges)
        {
            GraphBuilder graph = new GraphBuilder();
            // The empty-named vertex and its empty-tagged edge to q0 stand for the start arrow;
            // the tests leave them out of their counts.
            graph.UserAddVertix("");
            graph.UserAddEdge("", "q0", "");
            foreach (string edge in edges)
            {
                // Each edge string must be exactly three space-separated words, so a tag cannot
                // hold a space.
                string[] parts = edge.Split(' ');
                graph.UserAddEdge(parts[0], parts[2], parts[1]);
            }
            graph.InitializeFinalStates(finalStates.ToList());
            return graph;
        }

        [Fact]
        public void MinimizeMergesEquivalentStates()
        {
            GraphBuilder graph = Graph(new[] { "q2", "q3" },
                "q0 a q1", "q0 b q2", "q1 b q1", "q1 a q3", "q2 a q2", "q3 a q3");
            Minimizator minimizator = new Minimizator(graph.FinalStates, "q0", graph);

            GraphBuilder minimized = minimizator.Minimize();

            // q2 and q3 are both final and loop only on a, so they merge: 3 states, and 5 edges
            // (q0-a, q0-b, the b loop, q1-a, the a loop).
            Assert.Equal(3, minimized.myGraph.Vertices.Count(state => state != ""));
            Assert.Equal(5, minimized.myGraph.Edges.Count(edge => edge.Source != ""));
            Assert.Single(minimized.FinalStates);
            Assert.Contains(minimized.myGraph.Edges, edge => edge.Source == "" && edge.Target == minimizator.StartingState);
        }

        [Fact]
        public void ExpressionOfAutomatonWithLoop()
        {
            GraphBuilder graph = Graph(new[] { "q2" }, "q0 a q1", "q1 b q1", "q1 c q2");
            List<string> definitions = new List<string>();

            Assert.Equal(new[] { "a.(b)*.c" }, FormUsersFSM.Expression(graph, "q0", definitions));
            Assert.Empty(definitions);
            // Expression must leave the graph as it was: "", q0, q1 and q2.
            Assert.Equal(4, graph.myGraph.Vertices.Count());
        }

        [Fact]
        public void ExpressionNamesRepeatedParts()
        {
            GraphBuilder graph = Graph(new[] { "q3" }, "q0 ab q1", "q0 b q2", "q1 cd q3", "q2 cd q3", "q1 ab q2");
            List<string> definitions = new List<string>();

            Assert.Equal(new[] { "B.A+", "(b+B.B).A" }, FormUsersFSM.Expression(graph, "q0", definitions));
            Assert.Equal(new[] { "A = cd.&", "B = ab" }, definitions);
        }

        [Fact]
        public void StateWithNoWayOutIsNotFinite()
        {
            // q2 is not final and has no way out.
            GraphBuilder graph = Graph(new[] { "q1" }, "q0 a q1", "q0 b q2");

            Exception error = Assert.Throws<Exception>(() => FormUsersFSM.Expression(graph, "q0", new List<string>()));
            Assert.Equal("The automata is not finite!", error.Message);
        }
    }
}
