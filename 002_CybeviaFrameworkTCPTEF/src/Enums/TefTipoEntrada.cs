/*
 * Input kinds valued 0 to 4; an unset TefDefinicaoCampo.TipoEntrada holds ApenasLeitura.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefTipoEntrada
{
    ApenasLeitura,
    Todos,
    Numerico,
    Alfabetico,
    AlfaNumerico,
}
