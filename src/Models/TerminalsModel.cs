using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixletra.Models
{
    public class TerminalsModel
    {
        [JsonProperty("terminals")]
        public List<TerminalModel> Terminals { get; set; }
    }

    public class TerminalModel
    {
        [JsonProperty("terminal_id")]
        public string TerminalId { get; set; }

        [JsonProperty("terminal_name")]
        public string TerminalName { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }
    }
}
