/*
 * Minimizes a deterministic automaton by partition refinement: the constructor completes each
 * state's moves with a shared trap state, splits states into non-final (with trap) and final
 * classes, and queues a splitter for every symbol and class. Divide takes splitters from the queue
 * and calls Split, which breaks a class in two and queues more splitters, until the queue is
 * empty. Minimize must come after construction; it runs Divide and builds a new graph with one
 * vertex per class, named by its number. The trap's class and every edge into it are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuickGraph;
using System.Windows.Forms;
using LibGraph;

namespace Project
{
    class Minimizator
    {
        /// <summary>
        /// Maps each state name, trap included, to its outgoing symbol and destination pairs,
        /// completed so that each state has a move for every alphabet symbol.
        /// </summary>
        private Dictionary<string, List<OutRange>> StateInfoDictionary = new Dictionary<string, List<OutRange>>();
        /// <summary>
        /// The partition, keyed by class number from 1. Class 1 starts as the non-final states plus
        /// trap, and class 2 as the final states, which may be empty.
        /// </summary>
        private Dictionary<int, List<string>> classMembers = new Dictionary<int, List<string>>();
        /// <summary>
        /// The alphabet: distinct non-empty edge tags, in the order first seen.
        /// </summary>
        private List<string> possibleTransitions = new List<string>();
        /// <summary>
        /// Pending splitters, each pairing a symbol with the class whose predecessors it may
        /// separate.
        /// </summary>
        private Queue<Splitter> queue = new Queue<Splitter>();
        private List<string> acceptStates;
        private string startingState;
        private const string trap = "trap";

        /// <summary>
        /// Set by Minimize to the number of the class holding the start state, as a string; the
        /// startingState field keeps the original name.
        /// </summary>
        public string StartingState { get; private set; }

        public Minimizator(List<string> finalStates, string startingState, GraphBuilder graph)
        {
            this.startingState = startingState;
            this.acceptStates = finalStates;

            foreach (var item in graph.myGraph.Edges)
            {
                // The parser draws the start arrow as an edge with an empty tag from an
                // empty-named vertex, so skipping empty tags keeps that arrow out of the alphabet.
                if (!possibleTransitions.Contains(item.Tag))
                    if (item.Tag != string.Empty)
                        possibleTransitions.Add(item.Tag);
            }

            // The trap loops to itself on every symbol, so once it is entered no accepting state
            // can be reached.
            List<OutRange> rangeTrap = new List<OutRange>();
            foreach (var transition in possibleTransitions)
                rangeTrap.Add(new OutRange(transition, trap));

            StateInfoDictionary.Add(trap, rangeTrap);
            classMembers.Add(1, new List<string>());
            classMembers.Add(2, new List<string>());
            classMembers[1].Add(trap);

            foreach (var state in graph.myGraph.Vertices)
            {
                // Skips the empty-named start-marker vertex, which is not a real state.
                if (state != string.Empty)
                {
                    List<OutRange> ranges = new List<OutRange>();
                    List<string> outEdges = new List<string>();

                    foreach (var transition in graph.myGraph.OutEdges(state))
                    {
                        ranges.Add(new OutRange(transition.Tag, transition.Target));
                        if (!outEdges.Contains(transition.Tag))
                        {
                            outEdges.Add(transition.Tag);
                        }
                    }

                    // Completes the state: with alphabet {a, b}, a state that has only an a-edge
                    // gets (b, trap).
                    foreach (var transition in possibleTransitions)
                    {
                        if (!outEdges.Contains(transition))
                            ranges.Add(new OutRange(transition, trap));
                    }

                    if (finalStates.Contains(state))
                    {
                        StateInfoDictionary.Add(state, ranges);
                        classMembers[2].Add(state);
                    }
                    else
                    {
                        StateInfoDictionary.Add(state, ranges);
                        classMembers[1].Add(state);
                    }
                }
            }
            foreach (var item in possibleTransitions)
            {
                queue.Enqueue(new Splitter(item, 1));
                queue.Enqueue(new Splitter(item, 2));
            }

        }

        /// <summary>
        /// Returns one more than the largest class number of the partition. If classes 1, 2 and 3
        /// exist, it returns 4.
        /// </summary>
        private int FindFreeClassName()
        {
            int maxClass = 0;
            foreach (var equivalenceClass in classMembers.Keys)
            {
                if (equivalenceClass > maxClass)
                    maxClass = equivalenceClass;
            }
            return maxClass + 1;
        }

        /// <summary>
        /// Splits class key by whether each member's move on symbol lands in class
        /// equivalenceClass, and returns true if the class was divided. Example: class 1 = {trap,
        /// A, B}, class 2 = {C}, and only A goes to C on "a"; then class 1 keeps {A} and a new
        /// class 3 = {trap, B}.
        /// </summary>
        private bool Split(int key, string symbol, int equivalenceClass)
        {
            int newStateNum = 0;
            bool divided = false;
            List<string> belongWithOut = new List<string>();
            List<string> notBelongWithOut = new List<string>();
            bool result;
            foreach (var stateName in classMembers[key])
            {
                result = false;
                foreach (var range in StateInfoDictionary[stateName])
                {
                    if (range.Transition == symbol)
                    {
                        foreach (var name in classMembers[equivalenceClass])
                        {
                            if (range.DestinationState == name)
                            {
                                result = true;

                                break;
                            }
                        }
                        if (result)
                            belongWithOut.Add(stateName);
                        else
                            notBelongWithOut.Add(stateName);
                    }

                }
            }
            // If every member falls on one side, the class is left unchanged.
            if ((belongWithOut.Count != 0) && (notBelongWithOut.Count != 0))
            {
                divided = true;
                int memberCount = classMembers[key].Count;
                // Each pass removes one member and breaks, because removing from a list inside a
                // foreach over it would throw; memberCount passes are enough to remove all of
                // notBelongWithOut.
                for (int i = 0; i < memberCount; i++)
                {
                    foreach (var member in classMembers[key])
                    {
                        if (notBelongWithOut.Contains(member))
                        {
                            classMembers[key].Remove(member);

                            break;
                        }
                    }
                }
                // The moved members form a class numbered one above the current largest.
                classMembers.Add(newStateNum = FindFreeClassName(), notBelongWithOut);

                List<string> unCheckedSymbols = new List<string>();
                foreach (var transition in possibleTransitions)
                    unCheckedSymbols.Add(transition);

                // Symbols that already have a pending splitter for class key are dropped from
                // unCheckedSymbols, so the key class is not queued twice for them.
                foreach (var item in queue)
                    if (item.EquivalenceClass == key)
                        unCheckedSymbols.Remove(item.Symbol);

                // The new class becomes a splitter for every symbol; the old class is queued again
                // only for symbols that are not pending. If ("a",1) was queued over {a, b}, this
                // adds ("a",3), ("b",3) and ("b",1).
                foreach (var item in possibleTransitions)
                    queue.Enqueue(new Splitter(item, newStateNum));

                foreach (var item in possibleTransitions)
                {
                    if (unCheckedSymbols.Contains(item))
                        queue.Enqueue(new Splitter(item, key));
                }
            }

            return divided;
        }


        private void Divide()
        {
            // Runs until no splitter is pending; each round refines every class by the splitter at
            // the front.
            while (queue.Count != 0)
            {
                // The front is only read here; it is removed below, and only once it no longer
                // splits its own class.
                string symbol = queue.First().Symbol;
                int equivalenceClass = queue.First().EquivalenceClass;

                // The class count is taken once, so classes created during this round are not
                // split by this splitter until a later round.
                int finalSizeOfClassMembers = classMembers.Keys.Count;
                for (int i = 1; i < (finalSizeOfClassMembers + 1); i++)
                {
                    if (i != equivalenceClass)
                        Split(i, symbol, equivalenceClass);
                }
                // Class numbers run from 1 without gaps, because each new number is one above the
                // largest class.
                if (!Split(equivalenceClass, symbol, equivalenceClass))
                    queue.Dequeue();
            }
        }

        /// <summary>
        /// Returns the minimized graph, or null after showing an error when a class is empty, which
        /// happens when there are no final states.
        /// </summary>
        public GraphBuilder Minimize()
        {
            Divide();
            GraphBuilder builder = new GraphBuilder();
            int trapIndex = 0;
            foreach (var ccKey in classMembers.Keys)
            {
                if (classMembers[ccKey].Contains(trap))
                    trapIndex = ccKey;
            }

            foreach (var ccKey in classMembers.Keys)
            {
                if (ccKey != trapIndex)
                {
                    try
                    {
                        // Members of a class agree on acceptance, so the first one decides.
                        // First() on an empty class throws, and the catch reports the error.
                        if (acceptStates.Contains(classMembers[ccKey].First()))
                            builder.UserAddFinalVertix(ccKey.ToString());
                        else
                            builder.UserAddVertix(ccKey.ToString());
                    }
                    catch (InvalidOperationException)
                    {
                        MessageBox.Show("Automata without final states cannot be minimized...", "Error!", MessageBoxButtons.OK);
                        return null;
                    }
                    if (classMembers[ccKey].Contains(startingState))
                    {
                        StartingState = ccKey.ToString();
                        // Recreates the start arrow as the parser draws it, from an empty-named
                        // vertex with an empty tag.
                        builder.UserAddVertix(string.Empty);
                        builder.UserAddEdge(string.Empty, ccKey.ToString(), string.Empty);
                    }
                }
            }

            foreach (var ccKey in classMembers.Keys)
            {
                if (ccKey != trapIndex)
                {
                    // All members of a class move to the same classes, so the first member's moves
                    // stand for the whole class.
                    string state = classMembers[ccKey].First();
                    foreach (var item in StateInfoDictionary[state])
                    {
                        string destinationState = "";
                        // Moves into the trap's class are dropped, along with every state found
                        // equivalent to the trap.
                        if (!classMembers[trapIndex].Contains(item.DestinationState))
                        {
                            foreach (var cc in classMembers.Keys)
                            {
                                if (classMembers[cc].Contains(item.DestinationState))
                                {
                                    destinationState = cc.ToString();
                                    break;
                                }
                            }
                            builder.UserAddEdge(ccKey.ToString(), destinationState, item.Transition);
                        }
                    }
                }
            }
            return builder;
        }
    }
}
