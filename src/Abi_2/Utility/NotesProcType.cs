/*
 * Enum with two values, FALL and SPREAD.
 */
namespace Abi_2.Utility
{
	public enum NOTESPROCTYPE
	{
		FALL,
		SPREAD,
	}
}
