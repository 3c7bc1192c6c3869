using System;
using System.Collections.Generic;
using QuickGraph;
using QuickGraph.Graphviz;
using QuickGraph.Graphviz.Dot;
using System.Diagnostics;
using System.Linq;
using System.IO;

namespace LibGraph
{
    public class GraphBuilder
    {
        public int NumberOfGraphs { get; private set; }         // number of graphs presents amount of graphs we have to show.
        private List<String> finalStates = new List<string>();  // List for acceptable states.

        public Dictionary<String, String> basicDefinitions = new Dictionary<string, string>();  // dictionary with basic definitions.
        public Dictionary<String, String> finalDefinitions = new Dictionary<string, string>();  // dictionary with processed definitions f.e. raws A = (B+a), B = (b).

        public AdjacencyGraph<string, TaggedEdge<string, string>> myGraph                       // the main class, that allows us to form graph and than to show it.
            = new AdjacencyGraph<string, TaggedEdge<string, string>>();

        public List<String> FinalStates                                                         // input acceptable states.
        {
            get { return finalStates; }
        }

        public void InitializeFinalStates(List<String> finStates)
        {
            finalStates = finStates;
        }

        /// <summary>
        /// Every self-loop on a vertex is replaced by one loop whose label joins the old labels
        /// with "+", for example tags a and b become "a+b".
        /// </summary>
        public void ConcatSelfLoops()                                     // method, that combine multi-loops in one.
        {
            foreach (string vertex in myGraph.Vertices)                  // for every vertex.
            {
                List<String> edgesToConcat = new List<string>();         // container for loops-labels.
                // The out-degree counts all out-edges, loops included, so it is an upper bound on
                // how many loops this vertex can have.
                int numberOfConcats = myGraph.OutDegree(vertex);         // amount of out-degrees, max amount of loops.

                for (int i = 0; i < numberOfConcats; i++)
                {
                    // Each pass removes one loop and breaks at once, because removing an edge
                    // while enumerating OutEdges would invalidate the enumeration.
                    foreach (TaggedEdge<string, string> elem in myGraph.OutEdges(vertex)) //for every out-edge
                    {
                        if (elem.Target == vertex)                 // if it's loop.
                        {
                            edgesToConcat.Add(elem.Tag);   // add to container.
                            myGraph.RemoveEdge(elem);      // remove edge.  
                            break;
                        }
                    }
                }
                string concatLoops = "";

                if (edgesToConcat.Count != 0)                      // if there are loops, that we have removed.
                {
                    if (edgesToConcat.Count == 1)                  // if there is only one loop.
                        concatLoops = edgesToConcat.First();
                    else                                           // if there are many loops.
                    {
                        // ind counts the labels written so far, so "+" goes between labels and
                        // never after the last one.
                        int ind = 0;
                        foreach (string elem in edgesToConcat)
                        {
                            ind++;
                            concatLoops += elem;
                            if (ind != edgesToConcat.Count)        // + plus for all loops but not for the last one.
                                concatLoops += "+";
                        }
                    }
                    // The merged loop is added after the removals, so a later vertex in the outer
                    // loop never sees it.
                    UserAddEdge(vertex, vertex, concatLoops);      // add new loop.
                }
            }
        }

        public void UserAddVertix(string nameVert)                 // add vertex to graph.
        {
            myGraph.AddVertex(nameVert);
        }

        public void UserRemoveFinalVertix(string nameVert)          // remove final vertex from graph.
        {
            finalStates.Remove(nameVert);
        }

        public void UserAddEdge(string startVert, string endVert, string edgeText)    // add edge from startVert to endVert with text edgeText.
        {
            myGraph.AddEdge(new TaggedEdge<string, string>(startVert, endVert, edgeText));
        }

        public void UserAddFinalVertix(string nameVert)                               // add final vertex by its name.
        {
            myGraph.AddVertex(nameVert);
            finalStates.Add(nameVert);
        }

        public string MakeDot(int graphNum)                                           // the main method, that make dot-file for graphviz-run.
        {
            // Passing -1 leaves NumberOfGraphs unchanged, but -1 is still used in the file name
            // below.
            if (graphNum != -1)                                                       // forming NumberOfGraphs amount.
                NumberOfGraphs = graphNum;
            
            GraphvizAlgorithm<string, TaggedEdge<string, string>> graphviz = new GraphvizAlgorithm<string, TaggedEdge<string, string>>(myGraph); // initialize graph by data
            graphviz.FormatVertex += new FormatVertexEventHandler<string>(this.FormVertex);                                                     // delegate modifing of vertices.
            graphviz.FormatEdge += new FormatEdgeAction<string, TaggedEdge<string, string>>(this.FormEdge);                                     // delegate modifing of edges.

            string nameOfGraph = String.Format("graphviz{0}", graphNum);                                                  // form name of each picture.
            // The path points into a "Graphs" folder under the current directory, which is
            // created here when it does not exist yet.
            string dotFilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + "Graphs" + Path.DirectorySeparatorChar + nameOfGraph + ".dot";  // form path for them.
            Directory.CreateDirectory(Path.GetDirectoryName(dotFilePath));

            graphviz.Generate(new FileDotEngine(), dotFilePath);               // make .dot-file.

            // This is a relative path, so it is resolved against the current working directory.
            string dotPath = Path.Combine("Graphviz.2.38.0.2", "dot.exe");                   // input path to dot.exe, that work with a dot-file.
            if (File.Exists(dotPath))                                        // if it's right.
            {
                ProcessStartInfo start = new ProcessStartInfo(dotPath);      // run process.
                start.Arguments = string.Format("-Tpng -o \"{0}\" \"{1}\"", Path.ChangeExtension(dotFilePath, "png"),       // arguments for it (convert to png).
                    dotFilePath);
                start.UseShellExecute = false;                               // not to use shell.
                // Standard output has to be read to the end before WaitForExit, otherwise a full
                // pipe could block the renderer.
                start.RedirectStandardOutput = true;                         // output to console.
                start.CreateNoWindow = true;                                 // no separate window.
                Process process = Process.Start(start);                      // start process.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Dispose();
            }
            
            // The PNG path is returned even when dot.exe was not found, so callers cannot assume
            // the file exists.
            return Path.ChangeExtension(dotFilePath, "png");                    // return png-path as we've just created it.
        }
       
        private void FormVertex(object sender, FormatVertexEventArgs<string> vert)   // method to form vertexes.
        {
            // A vertex counts as final when its name appears in finalStates, and a duplicate entry
            // in that list has the same effect as a single one.
            bool finishVertex = false;
            foreach (string state in finalStates)                  
                if (vert.Vertex == state)                                            
                    finishVertex = true;                                             // check on final state.
            vert.VertexFormatter.Label = vert.Vertex;                                // input its name inside circle.

            if (finishVertex)                                                        // if final state - double circle.
                vert.VertexFormatter.Shape = GraphvizVertexShape.DoubleCircle;
            else                                                                     // else - circle.
                vert.VertexFormatter.Shape = GraphvizVertexShape.Circle;

            vert.VertexFormatter.StrokeColor = GraphvizColor.Black;                  // edge of the vertex - black.
            vert.VertexFormatter.FillColor = GraphvizColor.LightYellow;              // filling of the vertex - light-yellow.
            vert.VertexFormatter.Style = GraphvizVertexStyle.Bold;
            vert.VertexFormatter.Font = new GraphvizFont("Calibri", 12);             // name is written by font calibri.
        }

        private void FormEdge(object sender, FormatEdgeEventArgs<string, TaggedEdge<string, string>> edge)  // method to form edges.
        {
            // A null Tag would make the length check below throw.
            edge.EdgeFormatter.Label = new GraphvizEdgeLabel()                                              // edge's text.
            {
                Value = edge.Edge.Tag
            };
            // The size drops by 1 for every 60 characters, for example a 130-character label gives
            // 12 - 2 = 10, and a label of 720 or more characters gives a size of 0 or less.
            edge.EdgeFormatter.Font = new GraphvizFont("TimesNewRoman", 12 - edge.Edge.Tag.Length / 60);    // font - TimesNewRoman and size - depends on text's length.
            edge.EdgeFormatter.FontGraphvizColor = GraphvizColor.Black;                                     // color of the text - black.
            edge.EdgeFormatter.StrokeGraphvizColor = GraphvizColor.Black;                                   // color of edge - black.
        }
    }
}
