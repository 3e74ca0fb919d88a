using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MasterAppLib.Utils;

namespace MasterAppLib.Model
{
    /// <summary>
    /// A team plan as its QR code carries it: the JSON after "M-PE:&lt;format&gt;:".
    /// </summary>
    public class PlanoEquipaQRCode
    {
        public string Nome { get; set; }
        [JsonRequired]
        public string Credencial { get; set; }
        public bool PlanoEquipaFeito { get; set; }
        /// <summary>
        /// new DateTime(0) when the sector was never started.
        /// </summary>
        public DateTime SNEDataUltInicio { get; set; }
        public EstadoServico SNEEstado { get; set; }
        public EstadoBooleano SNEMoradasEstado { get; set; }
        public List<StreetMarketingQRCode> StreetMarketings { get; set; } = new List<StreetMarketingQRCode>();
        /// <summary>
        /// Serial number of NumerosSMS, null when the code carries no provider numbers.
        /// </summary>
        public string NumeroSerieNumerosSMS { get; set; }
        /// <summary>
        /// Provider numbers separated by ';'.
        /// </summary>
        public string NumerosSMS { get; set; }

        /// <summary>
        /// Throws when the text is not a plan.
        /// </summary>
        public static PlanoEquipaQRCode Deserialize(string json)
        {
            return Json.Deserialize<PlanoEquipaQRCode>(json);
        }
    }

    public class StreetMarketingQRCode
    {
        public string Credencial { get; set; }
        public EstadoServico SMEstado { get; set; }
    }
}
