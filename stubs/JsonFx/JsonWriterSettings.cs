// Stand-in for JsonFx's JsonWriterSettings (output options for JsonWriter).
namespace JsonFx.Json
{
	public class JsonWriterSettings
	{
		public bool PrettyPrint { get; set; }
	}
}
