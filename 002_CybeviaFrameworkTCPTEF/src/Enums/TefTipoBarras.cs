/*
 * Barcode input sources valued 0 to 2; Qualquer, 0, is the default.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefTipoBarras
{
    Qualquer,
    Digitado,
    Leitor
}
