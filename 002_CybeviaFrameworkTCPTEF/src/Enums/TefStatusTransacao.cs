/*
 * Transaction outcomes valued 0 to 5 implicitly; each Description's leading number matches its
 * member's value.
 */
using System.ComponentModel;

namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefStatusTransacao
{
    /// <summary>
    /// Only this member has no Description attribute.
    /// </summary>
    SucessoAutomatico,

    [Description("1 - Confirmação Manual")]
    SucessoManual,

    [Description("2 - Estorno, Erro na Impressão")]
    ErroImpressao,

    [Description("3 - Estorno, Erro no Dispensador")]
    ErroDispesador,

    [Description("4 - Estorno, Falta de Energia")]
    ErroEnergia,

    [Description("5 - Estorno Manual")]
    ErroDiverso
}
