/*
 * Operations numbered explicitly from 0 to 15 with no gaps.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefOperacao
{
    /// <summary>
    /// Being 0, this is what an unassigned operation field holds.
    /// </summary>
    Nenhuma = 0,
    Pagamento = 1,
    Administrativo = 2,
    TesteComunicacao = 3,
    Versao = 4,
    Fechamento = 5,
    Cancelamento = 6,
    Reimpressao = 7,
    PrePago = 8,
    PreAutorizacao = 9,
    ConsultaSaldo = 10,
    ConsultaCheque = 11,
    PagamentoConta = 12,
    RelatResumido = 13,
    RelatSintetico = 14,
    RelatDetalhado = 15,
}
