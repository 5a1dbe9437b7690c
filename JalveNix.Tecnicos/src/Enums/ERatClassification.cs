/*
 * Lists classification values numbered from 1, each tagged with a three-letter code through a
 * Description attribute, so the default value zero matches no member.
 */
using System.ComponentModel;

namespace JalveNix.Tecnicos.Enums
{
	public enum ERatClassification
	{
        [Description("PRE")]
        Preventiva = 1,

        [Description("CAR")]
        Carro = 2,

        [Description("REQ")]
        Requisição = 3,

        [Description("REC")]
        Recon = 4,

        [Description("EST")]
        EstoqueNoCliente = 5,

        [Description("CMP")]
        Compra = 6
    }
}
