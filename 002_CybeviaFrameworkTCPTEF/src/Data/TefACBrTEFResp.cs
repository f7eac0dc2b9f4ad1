/*
 * Result of a TEF operation, which TefTcpClient deserializes from broker JSON as the
 * EfetuarPagamento reply and inside several event args. QtdParcelas and DataHoraTransacaoLocal are
 * nullable, so they stay null when the payload omits them.
 */
namespace Cybevia.Framework.TCP.TEF.Data;

public class TefACBrTEFResp
{
    public bool Sucesso { get; set; }
    public string NSU { get; set; }
    public string CodigoAutorizacaoTransacao { get; set; }
    public decimal ValorTotal { get; set; }
    public decimal ValorOriginal { get; set; }
    public string NomeAdministradora { get; set; }
    public string Rede { get; set; }
    public string ModalidadePagto { get; set; }
    public string ModalidadePagtoDescrita { get; set; }
    public string TextoEspecialOperador { get; set; }
    public string ImagemComprovante2aVia { get; set; }
    public bool Confirmar { get; set; }
    public int? QtdParcelas { get; set; }
    public string StatusTransacao { get; set; }
    public string CodigoBandeiraPadrao { get; set; }
    public string Finalizacao { get; set; }
    public string CodigoRedeAutorizada { get; set; }
    public string Instituicao { get; set; }
    public DateTime? DataHoraTransacaoLocal { get; set; }

    public override string ToString()
    {
        // With TextoEspecialOperador null this yields "Sucesso: True - Mensagem: ", since
        // interpolation renders null as empty.
        return $"Sucesso: {Sucesso} - Mensagem: {TextoEspecialOperador}";
    }
}
