/*
 * Menu prompt; TefTcpClient replies with ItemSelecionado as the chosen index.
 */
namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoPerguntarMenuEventArgs
    {
        public string Titulo { get; set; }
        public string[] Opcoes { get; set; }
        public int ItemSelecionado { get; set; }
    }
}
