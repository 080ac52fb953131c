/*
 * Describes one logic action as a kind, an id string and untyped parameters. The kind is read and
 * written by its enum name, e.g. "setVar".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PanoramaVideoDemo.Model
{
    public class LogicActionModel
    {
        public enum ActionType
        {
            intern, //内部函数的评估
            setVar, //设置变量（Text类型）
            httpRequest,
            command
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public ActionType type { get; set; }

        public string idStr { get; set; }

        public List<object> parameters { get; set; }
    }
}
