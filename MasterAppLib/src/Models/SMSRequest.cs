using System;
using System.Text.Json.Serialization;
using SQLite;
using MasterAppLib.Utils;

namespace MasterAppLib.Models
{
    /// <summary>
    /// One SMS sent for a server request. The SMS carries this row's Id, which the reply quotes.
    /// </summary>
    public class SMSRequest
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ServerRequestId { get; set; }
        [JsonIgnore]
        public DateTime SentDate { get; set; }
        [JsonIgnore]
        public DateTime? RepliedDate { get; set; }
        [JsonIgnore]
        public string NumeroProvedorSMS { get; set; }
        public DateTime Date { get; set; }
        public int ObjectId { get; set; }
        public string AppID { get; set; }
        public int AppVersion { get; set; }
        public decimal GPSLatitude { get; set; }
        public decimal GPSLongitude { get; set; }
        public string Command { get; set; }
        public string Data { get; set; }
        public bool ModoTeste { get; set; }

        /// <summary>
        /// The text of the SMS.
        /// </summary>
        public string Serialize()
        {
            return Json.Serialize(this);
        }

        /// <summary>
        /// The order in the words of the plan's buttons. Data is the credential, followed for PO by
        /// a space and the observations.
        /// </summary>
        public static string GetMessageForCommand(string command, string data)
        {
            switch (command)
            {
                case "SI": return "INICIAR SECTOR " + data;
                case "SP": return "PARAR SECTOR " + data;
                case "ST": return "TERMINAR SECTOR " + data;
                case "SM": return "MORADAS TERMINADAS " + data;
                case "MI": return "INICIAR STREET MARKETING " + data;
                case "MP": return "PARAR STREET MARKETING " + data;
                case "MT": return "TERMINAR STREET MARKETING " + data;
                case "PO":
                    string[] parts = data.Split(' ', 2);
                    return "ENVIAR OBSERVAÇÕES " + parts[0] + ": " + parts[1];
                default: return command + " " + data;
            }
        }
    }
}
