/*
 * Screen targets with explicit values; TelaTodas is 0, the default.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefApiTela
{
    TelaTodas = 0,
    TelaOperador = 1,
    TelaCliente = 2,
}
