/*
 * Payment kinds valued 0 to 4 implicitly; NaoDefinido, 0, is the default.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefModalidadePagamento
{
    NaoDefinido,
    Cartao,
    Dinheiro,
    Cheque,
    CarteiraVirtual
}
