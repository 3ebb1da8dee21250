using System.Text;
using System.Text.Json;

namespace CyraLia.Shared.GenericModels
{
    /// <summary>
    /// Builds the JSON bodies that the client posts to the API.
    /// </summary>
    public static class Generics
    {
        public static string SerializeObj(object model) => JsonSerializer.Serialize(model);

        public static StringContent GenerateStringContent(string serialized) =>
            new StringContent(serialized, Encoding.UTF8, "application/json");
    }
}
