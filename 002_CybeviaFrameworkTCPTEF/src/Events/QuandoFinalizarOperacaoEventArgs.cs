/*
 * Final operation response; TefTcpClient raises it without sending any reply.
 */
using Cybevia.Framework.TCP.TEF.Data;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoFinalizarOperacaoEventArgs
    {
        public TefACBrTEFResp RespostaTEF { get; set; }
    }
}
