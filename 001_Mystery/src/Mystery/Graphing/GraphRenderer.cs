/*
 * Supplies the renderer with whichever GraphConsole is assigned to its public field.
 */
using UnityEngine;

namespace Mystery.Graphing
{
    public class GraphRenderer : IGraphConsoleRenderer
    {
        public GraphConsole GraphConsole;
        protected override IGraphConsole LoadGraph()
        {
            return GraphConsole;
        }
    }
}
