using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The name the command defs and most callers use for SimpleActionCommand.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandSimpleAction : SimpleActionCommand
	{
	}
}
