using System.Collections.Generic;
using Mystery.Graphing;
using UnityEngine;

/// <summary>
/// The app's debug plotter: keeps values and lines per named graph for the graph renderers.
/// Values logged without a name go to the graph that a renderer shows by default (named after
/// double); lines go to the graph named after string.
/// </summary>
public static class DebugGraph {
    static readonly Dictionary<string, GraphConsole> graphs = new Dictionary<string, GraphConsole>();

    public static IEnumerable<IGraphConsole> GetGraphEnumerator() {
        return graphs.Values;
    }

    public static void Log(string graphName, float value) {
        Graph(graphName).Log(value, Color.white);
    }

    public static void Log(float value, Color color) {
        Graph(typeof(double).Name).Log(value, color);
    }

    /// <summary>
    /// Adds a value to one of several series in a graph, the series told apart by colour.
    /// </summary>
    public static void MultiLog(string graphName, Color color, float value) {
        Graph(graphName).Log(value, color);
    }

    public static void MultiLog(Color color, float value) {
        Graph(typeof(double).Name).Log(value, color);
    }

    public static void Write(string line) {
        Graph(typeof(string).Name).Write(line);
    }

    public static void Write(string label, float value) {
        Write(label + " : " + value);
    }

    static GraphConsole Graph(string graphName) {
        GraphConsole graph;
        if (!graphs.TryGetValue(graphName, out graph)) {
            graph = ScriptableObject.CreateInstance<GraphConsole>();
            graph.name = graphName;
            graphs[graphName] = graph;
        }
        return graph;
    }
}
