/*
 * Holds the settings for capturing one input field: prompt, mask, input kind, length and value
 * bounds, hiding flag, validation rule, initial value and error messages. Nothing here checks them
 * against each other. As a record, two instances with equal properties compare equal, and the hash
 * changes whenever a setter runs.
 */
using Cybevia.Framework.TCP.TEF.Enums;

namespace Cybevia.Framework.TCP.TEF.Data;

/// <summary>
/// Definicoes para captura de dado
/// </summary>
public record TefDefinicaoCampo
{
    public string TituloPergunta { get; set; }
    public string MascaraCaptura { get; set; }
    public TefTipoEntrada TipoEntrada { get; set; }
    public int TamanhoMinimo { get; set; }
    public int TamanhoMaximo { get; set; }
    public decimal ValorMinimo { get; set; }
    public decimal ValorMaximo { get; set; }
    public bool OcultarDadosDigitados { get; set; }
    public TefValidacaoDado ValidacaoDado { get; set; }
    public string ValorInicial { get; set; }
    public string MsgErroValidacao { get; set; }
    public string MsgErroDadoMaior { get; set; }
    public string MsgErroDadoMenor { get; set; }
    public string MsgConfirmacaoDuplaDigitacao { get; set; }
    public TefTipoBarras TipoEntradaCodigoBarras { get; set; }
    public int TipoCampo { get; set; }
}
