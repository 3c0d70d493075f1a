// Stand-in for the Unity engine: Resources.Load of the assets under the `Resources/` folders that
// ship with the main code (copied beside the program by the build), and TextAsset.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {

    public static class Resources {
        public static T Load<T>(string path) where T : Object => Load(path) as T;

        // The file whose path under Resources/, without its extension, is `path`.
        public static Object Load(string path) {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(root)) return null;
            string file = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).FirstOrDefault(f =>
                Path.ChangeExtension(Path.GetRelativePath(root, f), null).Replace('\\', '/') == path);
            if (file == null) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }
    }

    public class TextAsset : Object {
        readonly byte[] data;

        public TextAsset(byte[] data) { this.data = data; }

        public byte[] bytes => data;
        public string text => Encoding.UTF8.GetString(data);
    }
}
