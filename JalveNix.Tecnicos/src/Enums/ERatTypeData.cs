/*
 * Two data kinds numbered from 1, so zero names none.
 */
namespace JalveNix.Tecnicos.Enums
{
    public enum ERatTypeData
    {
        Peças = 1,
        OrdemDeServiços = 2
    }
}
