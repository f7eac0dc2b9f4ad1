/*
 * Models numbered 0 to 2; Nenhum, 0, is the default.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefModelo
{
    Nenhum = 0,
    PayGoWeb = 1,
    CliSiTEF = 2,
}
