/*
 * Theme choices without explicit values, with Light as zero.
 */
namespace JalveNix.Tecnicos.Helpers
{
	public enum Theme
	{
        Light,
        Dark,
        Enterprise,
        Custom
    }
}
