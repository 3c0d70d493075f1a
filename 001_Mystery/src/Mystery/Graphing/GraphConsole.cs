using System.Collections.Generic;
using UnityEngine;

namespace Mystery.Graphing
{
    public interface IGraphConsole
    {
        string Name { get; }
        IList<GraphPoint> Points { get; }
        IList<string> Lines { get; }
    }

    public struct GraphPoint
    {
        public float time;
        public float value;
        public Color color;
    }

    /// <summary>
    /// A graph's recent values, each with its time and series colour, and its recent lines.
    /// </summary>
    public class GraphConsole : ScriptableObject, IGraphConsole
    {
        public const int Capacity = 1024;

        readonly List<GraphPoint> points = new List<GraphPoint>();
        readonly List<string> lines = new List<string>();

        public string Name { get { return name; } }
        public IList<GraphPoint> Points { get { return points; } }
        public IList<string> Lines { get { return lines; } }

        public void Log(float value, Color color)
        {
            if (points.Count == Capacity) points.RemoveAt(0);
            points.Add(new GraphPoint { time = Time.time, value = value, color = color });
        }

        public void Write(string line)
        {
            if (lines.Count == Capacity) lines.RemoveAt(0);
            lines.Add(line);
        }
    }

    /// <summary>
    /// Draws a graph; each renderer decides which graph it loads.
    /// </summary>
    public abstract class IGraphConsoleRenderer : MonoBehaviour
    {
        public IGraphConsole Graph { get; private set; }

        protected abstract IGraphConsole LoadGraph();

        void Start()
        {
            Graph = LoadGraph();
        }
    }

    /// <summary>
    /// The base of the components that watch another component for the graphs.
    /// </summary>
    public abstract class ComponentMonitorBase : MonoBehaviour
    {
    }
}
