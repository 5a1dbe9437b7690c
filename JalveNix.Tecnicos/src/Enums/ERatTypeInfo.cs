/*
 * Information types numbered from 1, each with a Description repeating its accented display name.
 */
using System.ComponentModel;

namespace JalveNix.Tecnicos.Enums
{
    public enum ERatTypeInfo
    {
        [Description("Requisição")]
        Requisição = 1,

        [Description("Orçamento")]
        Orçamento = 2,

        [Description("Aplicação")]
        Aplicação = 3,

        [Description("Devolução")]
        Devolução = 4
    }
}
