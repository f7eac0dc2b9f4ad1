/*
 * Wait notification; TefTcpClient replies with Cancelar as subscribers leave it.
 */
namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoEsperarOperacaoEventArgs
    {
        public string Operacao { get; set; } = string.Empty;
        public bool Cancelar { get; set; }
    }
}
