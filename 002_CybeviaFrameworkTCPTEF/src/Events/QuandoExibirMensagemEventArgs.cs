/*
 * Message display request; Terminal stays TelaTodas when the payload omits it.
 */
using Cybevia.Framework.TCP.TEF.Enums;

namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoExibirMensagemEventArgs
    {
        public TefApiTela Terminal { get; set; } = TefApiTela.TelaTodas;
        public string Mensagem { get; set; }
        public int MilissegundosExibicao { get; set; }
    }
}
