/*
 * Holds the code and message read from an error reply's payload.
 */
namespace Cybevia.Framework.TCP
{
    public class TcpError
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
