/*
 * Keeps the settings in memory as a dictionary of JSON nodes, read once from the file when it
 * exists, and writes the whole dictionary back on each Set. Get and Set share one lock, so a read
 * never sees a half-applied write and two writes never interleave in the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using MovieMaker.Config.ITF;

namespace MovieMaker.Config
{
    /// <summary>
    /// The user's settings, kept as one JSON object in a file of the user's folder.
    /// </summary>
    public class UserConfig : IUserConfig
    {
        private readonly string _file;
        private readonly Dictionary<string, JsonNode> _values;
        private readonly object _lock = new object();

        public UserConfig(string file)
        {
            _file = file;
            // A missing file starts an empty dictionary, and nothing is written until the first
            // Set.
            _values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonNode>>(File.ReadAllText(file))
                : new Dictionary<string, JsonNode>();
        }

        public T Get<T>(string key)
        {
            lock (_lock)
            {
                // A missing key or a stored JSON null gives default(T), such as 0 for int or null
                // for a class.
                return _values.TryGetValue(key, out JsonNode node) && node != null ? node.Deserialize<T>() : default(T);
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (_lock)
            {
                _values[key] = JsonSerializer.SerializeToNode(value);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
                File.WriteAllText(_file, JsonSerializer.Serialize(_values));
            }
        }
    }
}

namespace MovieMaker.Config.ITF
{
    public interface IUserConfig
    {
        T Get<T>(string key);

        void Set<T>(string key, T value);
    }
}
