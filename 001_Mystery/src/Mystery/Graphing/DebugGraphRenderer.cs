/*
 * Supplies the renderer with the registered debug graph whose Name equals GraphName, found by
 * linear search, or null if none matches.
 */
using Mystery.Graphing;
using UnityEngine;

namespace Mystery.Graphing
{
    public class DebugGraphRenderer : IGraphConsoleRenderer
    {
        /// <summary>
        /// Defaults to the name of the double type, "Double".
        /// </summary>
        public string GraphName = typeof(double).Name;
        protected override IGraphConsole LoadGraph()
        {
            var graphs = DebugGraph.GetGraphEnumerator();
            foreach (var graph in graphs)
            {
                if (graph.Name == GraphName)
                    return graph;
            }
            return null;
        }
    }
}
