/*
 * Sort directions by name; AtoZ is the default zero value.
 */
namespace JalveNix.Tecnicos.Enums
{
    public enum GuideSortType
    {
        AtoZ,
        ZtoA
    }
}
