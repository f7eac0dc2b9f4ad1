/*
 * Field prompt; TefTcpClient replies with Resposta, Cancelado and Validado as subscribers leave
 * them.
 */
using Cybevia.Framework.TCP.TEF.Data;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoPerguntarCampoEventArgs
    {
        public TefDefinicaoCampo DefinicaoCampo { get; set; }
        public string Resposta { get; set; }
        public bool Validado { get; set; }
        public bool Cancelado { get; set; }
    }
}
