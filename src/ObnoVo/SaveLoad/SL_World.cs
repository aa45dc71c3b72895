/*
 * Saved world: the world object, the things, areas and commands records, and the fog as raw bytes.
 */
namespace ObnoVo.SaveLoad
{
	public class SL_World
	{
		public World world;
		public SL_THINGS thing;
		public SL_AREAS areas;
		public SL_CMDS cmds;
		public byte[] fog;
	}
}
