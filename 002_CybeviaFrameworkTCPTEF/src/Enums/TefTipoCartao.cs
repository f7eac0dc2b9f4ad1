/*
 * Card types valued 0 to 6 implicitly; NaoDefinido, 0, is the default.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefTipoCartao
{
    NaoDefinido,
    Credito,
    Debito,
    Voucher,
    Frota,
    PrivateLabel,
    Outros
}
