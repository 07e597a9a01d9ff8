/*
 * Holds the settings for one make-ferment run and converts them to and from JSON with
 * Newtonsoft.Json, so they can be stored as a string and restored.
 */
using Newtonsoft.Json;

namespace Ferment4Core.Auto
{
    public class MakeFermentAutoData
    {
        //添加水的重量
        public double WaterKg { get; set; }

        //混合回流的时间(分钟)
        public double MixMinute { get; set; }

        //是否自动输送 如果自动 那么会一直输送直到空
        public bool AutoTransport { get; set; }

        public string GetData()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static MakeFermentAutoData GetObject(string data)
        {
            return JsonConvert.DeserializeObject<MakeFermentAutoData>(data);
        }
    }
}
