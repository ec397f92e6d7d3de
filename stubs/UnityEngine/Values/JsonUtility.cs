// Stand-in for Unity's UnityEngine.JsonUtility (engine not available here): FromJson only, handed to
// System.Text.Json with fields included, as Unity fills the public fields of a [Serializable] class.
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Fields);
    }
}
