/*
 * QR code data; stays empty when the payload omits it.
 */
namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoExibirQRCodeEventArgs
    {
        public string DadosQRCode { get; set; } = string.Empty;
    }
}
