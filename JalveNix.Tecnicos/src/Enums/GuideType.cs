/*
 * Guide categories without explicit values; InstructionManual is zero.
 */
namespace JalveNix.Tecnicos.Enums
{
    public enum GuideType
    {
        InstructionManual,
        TechnicalInstruction,
        QuickGuide
    }
}
