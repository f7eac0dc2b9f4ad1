/*
 * Settings record that TefTcpClient edits through its own properties and passes on Inicializar;
 * enum values are stored as ints.
 */
using Cybevia.Framework.TCP.TEF.Enums;

namespace Cybevia.Framework.TCP.TEF.Data
{
    public record TefConfig
    {
        public int Modelo { get; set; }
        public string PortaPinPad { get; set; }
        public string EmpresaRazao { get; set; }
        public string EmpresaCnpj { get; set; }
        public int ExibicaoQRCode { get; set; } = (int)TefTipoExibicaoQRCode.Texto;
    }
}
