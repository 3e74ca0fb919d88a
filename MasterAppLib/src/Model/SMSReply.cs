using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MasterAppLib.Models;
using MasterAppLib.Utils;

namespace MasterAppLib.Model
{
    /// <summary>
    /// The server's reply SMS, in JSON. It quotes the Id of the SMSRequest it answers and carries
    /// the plan's state after the order.
    /// </summary>
    public class SMSReply
    {
        [JsonRequired]
        public int SMSRequestId { get; set; }
        /// <summary>
        /// Build number of the newest app version.
        /// </summary>
        public int CurrentAppVersion { get; set; }
        /// <summary>
        /// 200 when the order was carried out; 400 and above when it was refused, for the Reason
        /// given.
        /// </summary>
        public int ResultCode { get; set; }
        public string Reason { get; set; }
        public bool PlanoEquipaFeito { get; set; }
        public EstadoServico SNEEstado { get; set; }
        public DateTime SNEDataUltInicio { get; set; }
        public EstadoBooleano SNEMoradasEstado { get; set; }
        public List<StreetMarketingQRCode> StreetMarketings { get; set; } = new List<StreetMarketingQRCode>();

        /// <summary>
        /// The class of ResultCode: 200, 400, 500...
        /// </summary>
        public int GetClass()
        {
            return ResultCode / 100 * 100;
        }

        /// <summary>
        /// The text of the alert for a refused order.
        /// </summary>
        public string GetMessage(SMSRequest sms, string credencial)
        {
            return $"A ordem {SMSRequest.GetMessageForCommand(sms.Command, sms.Data)} do plano {credencial} foi recusada: {Reason}";
        }

        /// <summary>
        /// Null when the text is not a reply.
        /// </summary>
        public static SMSReply Deserialize(string json)
        {
            try
            {
                return Json.Deserialize<SMSReply>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
