/*
 * Reasons numbered from 1, each carrying a three-letter code as its Description.
 */
using System.ComponentModel;

namespace JalveNix.Tecnicos.Enums
{
	public enum ERatReason
	{
        [Description("DES")]
        Desgaste = 1,

        [Description("GAR")]
        Garantia = 2,

        [Description("MAU")]
        MauUso = 3
    }
}
