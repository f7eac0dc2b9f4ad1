/*
 * Display targets start at 1, so the default value 0 matches no member.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefTipoExibicaoQRCode
{
    PinPad = 1,
    Aplicacao = 2,
    Texto = 3,
}
