/*
 * Tags a system with a byte-sized source code; FindOrGenerate defaults to Unknown (0).
 */
namespace GaldaVan.Elite
{
	public enum SystemSource : byte
	{
		Unknown = 0,
		Alpha4 = 4,
		Beta1 = 17,
		Beta2 = 18,
		Beta3 = 19,
		Gamma = 32,
		Release_100 = 100,
	}
}
