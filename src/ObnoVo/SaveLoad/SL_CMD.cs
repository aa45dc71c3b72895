/*
 * Empty save record type that carries no fields of its own.
 */
namespace ObnoVo.SaveLoad
{
	public class SL_CMD
	{
	}
}
