/*
 * Final transaction status and response; TefTcpClient raises it without sending a reply.
 */
using Cybevia.Framework.TCP.TEF.Data;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoFinalizarTransacaoEventArgs
    {
        public string Status { get; set; } = string.Empty;
        public TefACBrTEFResp RespostaTEF { get; set; }
    }
}
