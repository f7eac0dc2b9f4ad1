/*
 * Pending-transaction arguments; TefTcpClient replies with Cancelado and StatusTransacao as
 * subscribers leave them.
 */
using Cybevia.Framework.TCP.TEF.Data;
using Cybevia.Framework.TCP.TEF.Enums;
using System.Text.Json.Serialization;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoDetectarTransacaoPendenteEventArgs
    {
        public TefACBrTEFResp RespostaTEF { get; set; }
        public string MsgErro { get; set; } = "";
        public bool Cancelado { get; set; }   //'Informe se a transação deve ser [ta.Confirmada|ta.Desfeita]
        /// <summary>
        /// Ignored by JSON, so it is never read from the payload and is sent as 0 unless a
        /// subscriber sets it.
        /// </summary>
        [JsonIgnore]
        public TefStatusTransacao StatusTransacao { get; set; }
    }
}
