using System.Collections.Generic;
using System.Xml;
using LibGraph;
using DrawingSupporter;
using System.Windows.Forms;

namespace Project
{
    /// <summary>
    /// Представляет вершину как элемент TSML-XML.
    /// </summary>
    class TSMlVertex
    {
        /// <summary>
        /// Pairs a state's XML id with its name so that transition source and target ids can be
        /// mapped back to names.
        /// </summary>
        public string name { get;set;}
        public string id { get; set; }

        public TSMlVertex() { }
    }

    /// <summary>
    /// Выполняет преобразование TSML в готовые структурированные данные и обратно в XML.
    /// </summary>
    class TSMLtransformer
    {
        private Dictionary<string, string> stateID;
        private string startingState;
        private List<string> finalStates;
        private XmlDocument doc;
        private GraphBuilder graph;
        private XmlTextWriter textWritter;

        /// <summary>
        /// Загружает TSML-файл.
        /// </summary>
        /// <param name="filePath">Путь к файлу.</param>
        /// <param name="formChoice">Форма выбора (становится скрытой).</param>
        /// <param name="opened">Флаг, показывающий удалось ли открыть файл.</param>
        public TSMLtransformer(string filePath, ChoiceFSMForm formChoice, bool opened)
        {
            if (opened)
            {
                formChoice.Hide();
                graph = new GraphBuilder();
                doc = new XmlDocument();
                // With no resolver, the document cannot pull in external entities or DTDs while it
                // loads.
                doc.XmlResolver = null;
                doc.Load(filePath);
                XmlElement root = doc.DocumentElement;
                // Node reading has to come first, because transitions name their endpoints by
                // state id.
                GetEdgeList(root, GetNodeList(root));
                // If the form reports failure, the choice form is shown again instead of the new
                // one.
                FormUsersFSM myForm = new FormUsersFSM(graph, finalStates, startingState, formChoice);
                if(myForm.Success)
                    myForm.Show();
                else
                    formChoice.Show();
            }
        }

        /// <summary>
        /// Формирует XML-файл.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="stateList">Список вершин графа.</param>
        /// <param name="finalStateList">Список конечных состояний графа.</param>
        /// <param name="startingState">Стартовое состояние графа.</param>
        /// <param name="edgeList">Лист ребер графа.</param>
        public TSMLtransformer(string path, 
            List<Vertex> stateList, 
            List<string> finalStateList,
            string startingState,
            List<Edge> edgeList)
        {
            stateID = new Dictionary<string, string>();
            doc = new XmlDocument();

            CreateTSML(
                path, 
                stateList, 
                finalStateList, 
                startingState, 
                edgeList);
        }

        /// <summary>
        /// Корректирует XML-документ в соответствии с данными графа.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="stateList">Список вершин графа.</param>
        /// <param name="finalStateList">Список конечных состояний графа.</param>
        /// <param name="startingState">Стартовое состояние графа.</param>
        /// <param name="edgeList">Лист ребер графа.</param>
        void CreateTSML(string path, 
            List<Vertex> stateList, 
            List<string> finalStateList,
            string startingState,
            List<Edge> edgeList)
        {
            // Writes a file holding only an empty "graph" root and then reloads it. After that,
            // AppendState and AppendEdge can add children to DocumentElement.
            textWritter = new XmlTextWriter(path, System.Text.Encoding.UTF8);
            textWritter.WriteStartDocument();
            textWritter.WriteStartElement("graph");
            textWritter.WriteEndElement();
            textWritter.Close();
            doc.Load(path);

            // States are written in a fixed order: ordinary states, then final states, then the
            // start state last. Ids run state1, state2, and so on in that order.
            int IDnum = 1;
            foreach (var state in stateList)
                if (!finalStateList.Contains(state.Name) && state.Name != startingState)
                {
                    AppendState(state.Name, IDnum, false, false);
                    // Dictionary.Add throws on a repeated state name, so state names must be
                    // unique.
                    stateID.Add(state.Name, "state" + IDnum);
                    IDnum++;
                }
            foreach (var state in finalStateList)
                if (state != startingState)
                {
                    AppendState(state, IDnum, true, false);
                    stateID.Add(state, "state" + IDnum);
                    IDnum++;
                }

            // The start state is always written, with the start attribute, and with the accept
            // attribute too when it is a final state.
            AppendState(startingState, IDnum, finalStateList.Contains(startingState), true);
            stateID.Add(startingState, "state" + IDnum);

            // Transition ids get their own numbering from transition1, separate from the state
            // ids.
            IDnum = 1;
            foreach (Edge edge in edgeList)
            {
                // Both endpoints of every edge must be among the states written above, or the
                // lookup throws KeyNotFoundException.
                AppendEdge(edge.Transition, IDnum, stateID[edge.Source.Name], stateID[edge.Target.Name]);
                IDnum++;
            }

            doc.Save(path);
        }

        /// <summary>
        /// Получает список вершин графа из Xml корневого элемента.
        /// </summary>
        /// <param name="root">Xml-копневой элемент.</param>
        public List<TSMlVertex> GetNodeList(XmlElement root)
        {
            finalStates = new List<string>();
            List<TSMlVertex> nodeList = new List<TSMlVertex>();

            // Only direct children of the root are read. Elements other than "state" are skipped
            // here and handled by GetEdgeList.
            foreach (XmlNode state in root) 
            {
                if (state.Name == "state")
                    foreach (XmlNode stateName in state.ChildNodes)
                    {
                        if (stateName.Name == "name")
                        {
                            // The presence of a "start" or "accept" attribute marks the state,
                            // whatever its value.
                            XmlNode startingStateAtr = state.Attributes.GetNamedItem("start");
                            if (startingStateAtr != null)
                            {
                                startingState = stateName.InnerText;

                                // An empty-named vertex with an untagged edge draws the start
                                // arrow. Minimizator skips this vertex by its empty name.
                                graph.UserAddVertix("");
                                graph.UserAddEdge("", startingState, "");
                            }
                            XmlNode finalStateAtr = state.Attributes.GetNamedItem("accept");
                            if (finalStateAtr != null)
                                finalStates.Add(stateName.InnerText);

                            XmlNode idNode = state.Attributes.GetNamedItem("id");
                            nodeList.Add(
                                new TSMlVertex
                                {
                                    id = idNode.Value,
                                    name = stateName.InnerText
                                });

                            graph.UserAddVertix(stateName.InnerText);
                        }
                    }
            }
            return nodeList;
        }

        /// <summary>
        /// Получает список ребер графа из Xml корневого элемента.
        /// </summary>
        /// <param name="root">Xml-копневой элемент.</param>
        /// <param name="nodes">Список вершин, полученный из Xml-документа</param>
        public void GetEdgeList(XmlElement root, List<TSMlVertex> nodes)
        {
            foreach (XmlNode transition in root)
            {
                if (transition.Name == "transition")
                    foreach (XmlNode name in transition.ChildNodes)
                    {
                        if (name.Name == "name")
                        {
                            XmlNode attr = transition.Attributes.GetNamedItem("source");
                            // The source and target attributes must match the id of a state read
                            // earlier.
                            string source = nodes.Find(item => item.id == attr.Value).name;
                            attr = transition.Attributes.GetNamedItem("target");
                            string target = nodes.Find(item => item.id == attr.Value).name;
                            string tag = name.InnerText;
                            graph.UserAddEdge(
                                source, target, tag.Replace("+complete", " ").Replace("+", " "));
                        }
                    }
            }
        }

        /// <summary>
        /// Добавляет вершину графа в Xml-документ.
        /// </summary>
        /// <param name="name">Название вершины (Тег Xml-документа).</param>
        /// <param name="num">Id вершины (Тег Xml-документа).</param>
        /// <param name="isFinal">Конечная ли вершина.</param>
        /// <param name="isStarting">Стартовая ли вершина.</param>
        public void AppendState(string name, int num, bool isFinal, bool isStarting)
        {
            XmlNode state = doc.CreateElement("state");
            // The element is attached to the root first. The attributes and the name child are
            // added to it afterwards.
            doc.DocumentElement.AppendChild(state);

            XmlAttribute idAttribute = doc.CreateAttribute("id");
            idAttribute.Value = "state" + num;
            state.Attributes.Append(idAttribute);

            XmlNode stateName = doc.CreateElement("name");
            stateName.InnerText = name;
            state.AppendChild(stateName);

            // An attribute is only written when the flag is true. The reader checks only whether
            // an attribute is present.
            if (isFinal)
            {
                XmlAttribute accept = doc.CreateAttribute("accept");
                accept.Value = "true";
                state.Attributes.Append(accept);
            }
            if (isStarting)
            {
                XmlAttribute start = doc.CreateAttribute("start");
                start.Value = "true";
                state.Attributes.Append(start);
            }
        }
        /// <summary>
        /// Добавляет дугу графа в Xml-документ.
        /// </summary>
        /// <param name="name">Название дуги (Тег Xml-документа).</param>
        /// <param name="num">Id дуги (Тег Xml-документа).</param>
        /// <param name="source">Начало дуги (Тег Xml-документа).</param>
        /// <param name="target">Конец дуги (Тег Xml-документа).</param>
        public void AppendEdge(string name, int num, string source, string target)
        {
            XmlNode edge = doc.CreateElement("transition");
            doc.DocumentElement.AppendChild(edge);

            XmlAttribute idAttribute = doc.CreateAttribute("id");
            idAttribute.Value = "transition" + num;
            edge.Attributes.Append(idAttribute);

            XmlAttribute sourceAttribute = doc.CreateAttribute("source");
            sourceAttribute.Value = source;
            edge.Attributes.Append(sourceAttribute);

            XmlAttribute targetAttribute = doc.CreateAttribute("target");
            targetAttribute.Value = target;
            edge.Attributes.Append(targetAttribute);

            XmlNode edgeName = doc.CreateElement("name");
            edgeName.InnerText = name;
            edge.AppendChild(edgeName);
        }

    }
}
