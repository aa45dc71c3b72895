using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Fetch water: WorkParam0 says where from (1 a water grid in WorkParam1, 2 a building in
	/// WorkParam1); counted in trips.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandCarryWater : CommandCarry
	{
	}
}
