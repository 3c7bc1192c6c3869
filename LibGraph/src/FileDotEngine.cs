/*
 * Saves the given dot text unchanged to the output path instead of rendering an image; the image
 * type is ignored.
 */
using QuickGraph.Graphviz.Dot;
using System.IO;
using QuickGraph.Graphviz;

namespace LibGraph
{
    // the class is using for filing graph as dot-file.
    public class FileDotEngine : IDotEngine
    {
        public string Run(GraphvizImageType imageType, string dot, string outputFileName)
        {
            using(var writer = new StreamWriter(outputFileName))
            {
                writer.Write(dot);
            }
            // Returns only the file name, without its folder.
            return Path.GetFileName(outputFileName);
        }
    }
}
