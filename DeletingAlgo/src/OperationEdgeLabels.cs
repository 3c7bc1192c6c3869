/*
 * Turns a labelled directed graph into expression text by removing vertices one at a time and
 * folding each removed vertex's edges into new labels built with '.', '+' and '(...)*'. A caller
 * first runs TransformGraph to add one fresh final vertex fed by "&" edges. It then repeats
 * NonFinalLeft, to pick the cheapest removable vertex, and RemoveNonFinalState, to bypass that
 * vertex. FinalRemoval then reads the labels left on the starting state's out-edges. All steps
 * share the graph, the untouched list and the state names given to the constructor, and
 * RemoveNonFinalState stores repeated sub-expressions under letter codes in the graph's
 * finalDefinitions table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuickGraph;

namespace DeletingAlgo
{
    /// <summary>
    /// One outgoing edge of the vertex being removed, recorded as its label and the vertex it leads
    /// to.
    /// </summary>
    public class OutEdgeList
    {
        public string EdgeLabel { get; set; }
        public string TargetVertex { get; set; }
    }

    /// <summary>
    /// One incoming edge of the vertex being removed, recorded as its label and the vertex it comes
    /// from.
    /// </summary>
    public class InEdgeList
    {
        public string EdgeLabel { get; set; }
        public string SourceVertex { get; set; }

    }

    public class StateRemoval
    {
        /// <summary>
        /// Both edge lists are replaced with new empty lists at the start of every
        /// RemoveNonFinalState call, so they only describe the vertex currently being removed.
        /// </summary>
        private List<OutEdgeList> exitingEdges = new List<OutEdgeList>();
        private List<InEdgeList> enteringEdges = new List<InEdgeList>();
        /// <summary>
        /// Vertices that NonFinalLeft never offers for removal; TransformGraph also redirects each
        /// of them, except the starting state, to the new final vertex.
        /// </summary>
        private List<string> untouchedStatesList;
        private  string startingState;
        /// <summary>
        /// Set only by the constructor; RemoveNonFinalState uses it to leave an existing edge from
        /// the starting state to this vertex unmerged.
        /// </summary>
        private  string uniqueFinal;
        private LibGraph.GraphBuilder graph;
        Random rand = new Random();

        public StateRemoval(LibGraph.GraphBuilder changhedGraph, List<string> list, string headState, string unqueFinal)
        {
            uniqueFinal = unqueFinal;
            startingState = headState;
            untouchedStatesList = list;
            graph = changhedGraph;
        }


        /// <summary>
        /// Linear search by string equality; with an empty list every vertex counts as removable.
        /// </summary>
        public bool isUntouched(string vertexName)
        {
            return untouchedStatesList.Exists(x => x == vertexName);
        }

        /// <summary>
        /// Adds a vertex with a fresh random name, returned through the out parameter, and marks it
        /// final. Each listed state other than the empty string and the starting state loses its
        /// final mark and gets an "&amp;" edge to it. The starting state keeps its own final mark.
        /// </summary>
        public LibGraph.GraphBuilder TransformGraph(out string uniqueFinal)
        {
            graph.UserAddFinalVertix(uniqueFinal =  RandomVertexName());
            foreach (string x in untouchedStatesList)
            {
                if (x != String.Empty && x != startingState)
                {
                    graph.UserRemoveFinalVertix(x);
                    graph.UserAddEdge(x, uniqueFinal, "&");
                }
            }
            return graph;
        }

        /// <summary>
        /// Scores each vertex as (incoming label length × outgoing label length) + (incoming edge
        /// count × outgoing edge count × self-loop label length). Example: entering labels "a" and
        /// "bc", one exiting label "d" and a loop "e" give 3×1 + 2×1×1 = 5. It returns true when
        /// any vertex that touches an edge is not untouched, and name receives the lowest-scoring
        /// such vertex. Vertices with no edges are never scored.
        /// </summary>
        public bool NonFinalLeft(out string name)
        {
            //Calculation of the edges
            bool left = false;
            name = "";
            // Runs before counting, so the scores describe the graph as ConcatSelfLoops leaves it.
            graph.ConcatSelfLoops();

            Dictionary<string, int> inVertixLength = new Dictionary<string, int>();
            Dictionary<string, int> outVertixLength = new Dictionary<string, int>();

            Dictionary<string, int> inVertixEdges = new Dictionary<string, int>();
            Dictionary<string, int> outVertixEdges = new Dictionary<string, int>();

            Dictionary<string, int> loopVertixLength = new Dictionary<string, int>();

            Dictionary<string, int> vertexResult = new Dictionary<string, int>();


            // Every endpoint gets a zero entry in all five maps before anything is added, so the
            // lookups in the scoring loop below never miss a key.
            foreach (TaggedEdge<string, string> edge in graph.myGraph.Edges)
            {
                if (!loopVertixLength.Keys.Contains(edge.Source))
                    loopVertixLength.Add(edge.Source, 0);
                if (!loopVertixLength.Keys.Contains(edge.Target))
                    loopVertixLength.Add(edge.Target, 0);

                if (!inVertixLength.Keys.Contains(edge.Target))
                {
                    inVertixLength.Add(edge.Target, 0);
                    inVertixEdges.Add(edge.Target, 0);
                }
                if (!inVertixLength.Keys.Contains(edge.Source))
                {
                    inVertixLength.Add(edge.Source, 0);
                    inVertixEdges.Add(edge.Source, 0);
                }

                if (!outVertixLength.Keys.Contains(edge.Source))
                {
                    outVertixLength.Add(edge.Source, 0);
                    outVertixEdges.Add(edge.Source, 0);
                }
                if (!outVertixLength.Keys.Contains(edge.Target))
                {
                    outVertixLength.Add(edge.Target, 0);
                    outVertixEdges.Add(edge.Target, 0);
                }



                // A self-loop's label length counts only toward the loop figure; any other edge
                // adds to its target's incoming figures and its source's outgoing figures.
                if (edge.Source == edge.Target)
                    loopVertixLength[edge.Source] += edge.Tag.Length;
                else
                {
                    inVertixLength[edge.Target] += edge.Tag.Length;
                    inVertixEdges[edge.Target]++;

                    outVertixLength[edge.Source] += edge.Tag.Length;
                    outVertixEdges[edge.Source]++;
                }
            }

            foreach (string vertexName in inVertixLength.Keys)
            {
                vertexResult.Add(vertexName, ((inVertixLength[vertexName] * outVertixLength[vertexName]) + (inVertixEdges[vertexName] * outVertixEdges[vertexName] * loopVertixLength[vertexName])));
            }
            //End of Calculation

            //Finding the next vertex to move
            int min = 1000000000;
            // Ties keep the first vertex reached. A removable vertex scoring at or above the
            // starting minimum still makes the result true, but leaves name as "".
            foreach (string vertexName in vertexResult.Keys)
            {
                if (!isUntouched(vertexName))       //if the state is untouched, there is no point to try and delete it
                {
                    if (vertexResult[vertexName] < min)
                    {
                        min = vertexResult[vertexName];
                        name = vertexName;
                    }
                    left = true;
                }
            }

            return left;
        }



        /// <summary>
        /// For every pair of entering edge and exiting edge, an edge from the entering source to
        /// the exiting target replaces the path through the vertex. Its label is any existing
        /// direct label plus "+", then the entering label, then ".(loop)*" if there is a self-loop,
        /// then "." and the exiting label. Example: entering "a", loop "b", exiting "c+d" and
        /// direct edge "e" give "e+a.(b)*.(c+d)". Afterwards the vertex is deleted and repeated
        /// sub-expressions are given codes.
        /// </summary>
        public LibGraph.GraphBuilder RemoveNonFinalState(string nameOfVertex)
        {
            int exit;
            int entr;
            string loop = string.Empty;
            bool HasEntring = false;
            enteringEdges = new List<InEdgeList>();
            exitingEdges = new List<OutEdgeList>();
            // A vertex with no out-edges at all is rejected before anything changes; a self-loop
            // counts as an out-edge here.
            if (graph.myGraph.OutEdges(nameOfVertex).Count() == 0)
                throw new Exception("The automata is not finite!");

            foreach (TaggedEdge<string, string> edge in graph.myGraph.OutEdges(nameOfVertex))
            {
                // If there are several self-loops, only the label of the last one enumerated is
                // kept.
                if (edge.Target == nameOfVertex)
                    loop = edge.Tag;
                else
                    exitingEdges.Add(new OutEdgeList() { EdgeLabel = edge.Tag, TargetVertex = edge.Target });
            }
            foreach (TaggedEdge<string, string> edge in graph.myGraph.Edges)
            {
                if (edge.Target == nameOfVertex && edge.Source != nameOfVertex)
                {
                    enteringEdges.Add(new InEdgeList() { EdgeLabel = edge.Tag, SourceVertex = edge.Source });
                    HasEntring = true;
                }
            }
            // Needing an entering edge from another vertex ensures at least one bypass edge is
            // built; this is checked before the graph is changed.
            if (!HasEntring)
            {
                throw new Exception("The automata is not finite!");
            }
            exit = exitingEdges.Count;
            entr = enteringEdges.Count;
            List<string> list = new List<string>();
            Dictionary<string, int> prefixes = new Dictionary<string, int>();

            for (int inEdge = 0; inEdge < entr; inEdge++)
            {
                for (int outEdge = 0; outEdge < exit; outEdge++)
                {
                    graph.ConcatSelfLoops();
                    string ActiveEdge = "";
                    bool MoreEdges = false;

                    TaggedEdge<string, string> edge;
                    string vertexNameIn = enteringEdges[inEdge].SourceVertex;
                    string vertexNameOut = exitingEdges[outEdge].TargetVertex;
                    // An existing direct edge is removed further down and its label placed first
                    // with "+". The pair from the starting state to the unique final vertex is
                    // skipped, so that edge is not merged.
                    if (graph.myGraph.TryGetEdge(vertexNameIn, vertexNameOut, out edge) && !(vertexNameIn == startingState & vertexNameOut == uniqueFinal))
                    {
                        ActiveEdge = edge.Tag + "+";
                        MoreEdges = true;
                    }


                    if (ActiveEdge != "" && (ActiveEdge.Last() != '+'))
                        ActiveEdge += "+";

                    string temp = "";
                    // Wrapping a label that contains '+' in parentheses keeps the union together
                    // when it is joined with '.'.
                    if (enteringEdges[inEdge].EdgeLabel.Contains("+"))
                    {
                        temp += "(" + enteringEdges[inEdge].EdgeLabel + ")";
                    }
                    else
                    {
                        temp += enteringEdges[inEdge].EdgeLabel;
                    }


                    if (loop != string.Empty)
                    {
                        if (temp != "" && (temp.Last() != '.'))
                            temp += ".";
                        temp += "(" + loop + ")*";
                    }

                    // The entering label plus the loop star is kept as a candidate prefix for
                    // DefinePrefixes; only strings longer than two characters are kept.
                    if (!(prefixes.Keys.Contains(temp)) && temp.Length > 2)
                        prefixes.Add(temp,0);

                    if (temp != "" && (temp.Last() != '.'))
                        temp += ".";
                    if (exitingEdges[outEdge].EdgeLabel.Contains("+"))
                    {
                        temp += "(" + exitingEdges[outEdge].EdgeLabel + ")";
                    }
                    else
                    {
                        temp += exitingEdges[outEdge].EdgeLabel;
                    }

                    if (MoreEdges)
                        graph.myGraph.RemoveEdge(edge);
                   
                    graph.UserAddEdge(enteringEdges[inEdge].SourceVertex, exitingEdges[outEdge].TargetVertex, ActiveEdge + temp);
                    // The first time a label is built in this call it is just remembered. A repeat
                    // that is not yet defined gets a code from the count of definitions: letter
                    // 'A' + count % 26, followed by count / 26 once count reaches 26, so 0 gives
                    // "A" and 27 gives "B1".
                    if (!list.Contains(ActiveEdge + temp))
                        list.Add(ActiveEdge + temp);
                    else if(!graph.finalDefinitions.Values.Contains(ActiveEdge + temp))
                    {
                        int i = (graph.finalDefinitions.Values.Count);
                        string definition = ((char)((i % 26) + 'A')).ToString();
                        if (i >= 26)
                            definition += (i / 26).ToString();
                        graph.finalDefinitions.Add(definition,ActiveEdge + temp);
                    }
                }
            }

            graph.ConcatSelfLoops();
            // Deleting the vertex through QuickGraph also removes every edge still attached to it.
            graph.myGraph.RemoveVertex(nameOfVertex);

            //Define Operators and Operations
            DefineSubprocesses();
            // Runs after DefineSubprocesses, so the codes it adds are the ones substituted into
            // the edge labels here.
            DefinePrefixes(prefixes);

            return graph;
        }

        /// <summary>
        /// Splits each edge label at '+' and replaces any part equal to a defined expression with
        /// its code. It then counts how often each candidate prefix appears across all rewritten
        /// labels. A prefix seen more than once gets a new code numbered after the existing
        /// definitions, is replaced in every label, and is then added to finalDefinitions.
        /// </summary>
        private void DefinePrefixes(Dictionary<string,int> prefixes)
        {
            // Longest prefixes come first, so they are counted and coded before shorter ones they
            // may contain.
            List<string> keysSortedByLength = SortByLength(new List<string>(prefixes.Keys));
            foreach (TaggedEdge<string,string> edge in graph.myGraph.Edges)
            {
                string label = "";
                string[] operations = edge.Tag.Split('+');
                int i = 0;
                foreach (string eachOperation in operations)
                {
                    i++;
                    if (graph.finalDefinitions.Values.Contains(eachOperation))
                    {
                        foreach (string eachPrefix in graph.finalDefinitions.Keys)
                            if (graph.finalDefinitions[eachPrefix] == eachOperation)
                                label += eachPrefix;
                    }
                    else
                        label += eachOperation;

                    // The '+' separators are put back only between parts, so the number of parts
                    // is unchanged.
                    if (i != operations.Length)
                        label += "+";
                }
                edge.Tag = label;

                // Counts add up over all edges, so a prefix used once on each of two edges reaches
                // 2 and gets a code.
                foreach (string k in keysSortedByLength)
                    prefixes[k] += CountOccurance(label, k);

            }

            Dictionary<string, string> newPrefs = new Dictionary<string, string>();
            foreach (string key in keysSortedByLength)
            {
                if (prefixes[key] > 1)
                {
                    int i = (graph.finalDefinitions.Values.Count + newPrefs.Count);
                    string definition = ((char)((i % 26) + 'A')).ToString();
                    if (i >= 26)
                        definition += (i / 26).ToString();
                    newPrefs.Add(definition, key);
                }
            }

            foreach (TaggedEdge<string, string> edge in graph.myGraph.Edges)
            {
                foreach (string newPrefix in newPrefs.Keys)
                    edge.Tag = RemoveIdentic(edge.Tag, newPrefs[newPrefix], newPrefix);
            }

            //Add prefixes to the Defined list
            foreach (string newPrefix in newPrefs.Keys)
                graph.finalDefinitions.Add(newPrefix, newPrefs[newPrefix]);
        }

        /// <summary>
        /// Replaces a label that equals a defined expression with its code. It then splits the
        /// label at '+' signs outside parentheses, so "(a+b).c+d" yields "(a+b).c" and "d". Any
        /// piece longer than one character that appears a second time, on this or another edge,
        /// gets a new code if it has none. It only fills the table; DefinePrefixes writes the codes
        /// into the labels.
        /// </summary>
        private void DefineSubprocesses()
        {
            List<string> letsDefine = new List<string>();
            foreach (TaggedEdge<string, string> edge in graph.myGraph.Edges)
            {
                foreach (string key in graph.finalDefinitions.Keys)
                    if (graph.finalDefinitions[key] == edge.Tag)
                        edge.Tag = key;

                var parts = edge.Tag.Split('+');
                List<string> divisions = new List<string>();
                for (int i = 0; i < parts.Length; i++)
                {
                    int opening = 0;
                    int closing = 0;
                    foreach (char character in parts[i])
                    {
                        if (character == '(')
                            opening++;
                        else if (character == ')')
                            closing++;
                    }

                    if (opening == closing)
                        divisions.Add(parts[i]);
                    else
                    {
                        string addToSend = parts[i];
                        // Pieces are joined back with '+' until the counts of '(' and ')' match,
                        // which relies on each label having balanced parentheses.
                        do
                        {
                            i++;
                            addToSend += "+" + parts[i];
                            opening = 0;
                            closing = 0;
                            foreach (char character in addToSend)
                            {
                                if (character == '(')
                                    opening++;
                                else if (character == ')')
                                    closing++;
                            }
                        }
                        while (opening != closing);
                        divisions.Add(addToSend);
                    }
                }

                foreach (string division in divisions)
                {
                    if (division.Length != 1)
                    {
                        if (!letsDefine.Contains(division))
                            letsDefine.Add(division);
                        else if(!graph.finalDefinitions.Values.Contains(division))
                        {
                            int i = graph.finalDefinitions.Values.Count;
                            string definition = ((char)((i % 26) + 'A')).ToString();
                            if (i >= 26)
                                definition += (i / 26);
                            graph.finalDefinitions.Add(definition, division);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Counts non-overlapping occurrences from the drop in length: "abcab" with "ab" gives (5 −
        /// 1) / 2 = 2. The substring must not be empty; the callers pass prefixes longer than two
        /// characters.
        /// </summary>
        private int CountOccurance(string str, string substr)
        {
            return (str.Length - str.Replace(substr, "").Length) / substr.Length;
        }
        /// <summary>
        /// Moves strings out of the given list, longest first and in list order within one length,
        /// until the list is empty. The argument is emptied, so the caller passes a copy. An empty
        /// list returns an empty result.
        /// </summary>
        private List<string> SortByLength(List<string> list)
        {
            List<string> keysSortedByLength = new List<string>();
            int biggest = 0;
            do
            {
                biggest = 0;

                foreach (var names in list)
                    if (names.Length > biggest)
                        biggest = names.Length;

                bool found = false;
                do
                {
                    found = false;
                    foreach (var names in list)
                    {
                        if (names.Length == biggest)
                        {
                            found = true;
                            list.Remove(names);
                            keysSortedByLength.Add(names);
                            break;
                        }
                    }
                }
                while (found);
            }
            while (list.Count > 0);

            return keysSortedByLength;
        }
        /// <summary>
        /// Replaces each non-overlapping occurrence from left to right, so "xabyab" with "ab" → "C"
        /// gives "xCyC"; a string without the substring comes back unchanged.
        /// </summary>
        private string RemoveIdentic(string str, string substr, string change)
        {
            string finStr = "";
            if (str.Contains(substr))
            {
                do
                {
                    int i = str.IndexOf(substr);
                    finStr += str.Substring(0, i) + change;
                    str = str.Remove(0, i + substr.Length);
                }
                while (str.Contains(substr));
            }
            finStr += str;

            return finStr;
        }
        /// <summary>
        /// Candidate names are decimal numbers from 65 to 96, such as "72". While the name is
        /// already taken, another such number is appended, as in "7281", until the name is free.
        /// </summary>
        public string RandomVertexName()
        {
            string temp = rand.Next(65, 97).ToString();
            if (graph.myGraph.Vertices.Contains(temp))
            {
                do
                {
                    temp += rand.Next(65, 97).ToString();
                }
                while (graph.myGraph.Vertices.Contains(temp));
            }
            return temp;
        }


        /// <summary>
        /// Removes empty strings from the list in place and returns the same list. Each outer pass
        /// removes at most one, and there are as many passes as there were items at the start, so
        /// all of them go.
        /// </summary>
        public List<string> DeleteBrackets(List<string> expressions)
        {
            for (int i = 0; i < expressions.Count; i++)
            {
                expressions[i].Remove(0, 1);
                expressions[i].Remove(expressions[i].Length - 1, 1);
            }
            int len = expressions.Count;
            for (int i = 0; i < len; i++)
            {
                foreach (string s in expressions)
                {
                    if (s == "")
                    {
                        expressions.Remove(s);
                        break;
                    }

                }

            }
            return expressions;
        }
        /// <summary>
        /// Reads only the out-edges of the starting state in the graph passed in, turning newlines
        /// into spaces and rewriting each label through Change before empty results are dropped.
        /// </summary>
        public List<string> FinalRemoval(LibGraph.GraphBuilder graph)
        {
            List<string> array = new List<string>();
            foreach (TaggedEdge<string, string> edge in graph.myGraph.OutEdges(startingState))
            {
                array.Add(Change(edge.Tag.Replace('\n', ' ')));
            }
            array = DeleteBrackets(array);
            for (int i = 0; i < array.Count; i++)
            {
                // '+' joins the items that are left after empties were dropped, so the last one gets
                // none.
                if (i != array.Count - 1)
                    array[i] += "+";
            }
            return array;
        }

        /// <summary>
        /// Example: "&amp;+b" becomes "Ɛ+b", because the '+' finds '&amp;' as the last character
        /// and replaces it. An "&amp;" at the very end that does not follow '.' is kept as it is.
        /// </summary>
        public string Change(string expression)
        {
            string result = "";
            foreach (char character in expression)
            {
                // "&" after a '.' is dropped with the dot, so "a.&" becomes "a". An "&" followed
                // by '+' becomes Ɛ, which marks the empty word.
                if ((character == '&') && result.Length > 0 && (result[result.Length - 1] == '.'))
                    result = result.Remove(result.Length - 1);
                else if ((character == '+') && result.Length > 0 && (result[result.Length - 1] == '&'))
                {
                    result = result.Remove(result.Length - 1);
                    result += "Ɛ";
                    result += character;
                }
                else
                    result += character;
            }
            return result;
        }
    }
}
