// Stand-in for the CodeBetter.Json library (not served by NuGet): only the members that
// RemoteBatteryWatcherWM calls, handing the work on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace CodeBetter.Json
{
    public static class Converter
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
