using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// A formation: a disciple opens or closes it with a simple action at the building.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingHelperZhen : BuildingHelper
	{
		public enum g_emZhenState
		{
			Closed = 0,
			WaitOpen,
			OnActive,
			WaitClose
		}

		[JsonProperty]
		public g_emZhenState State;

		public void Open()
		{
			State = g_emZhenState.OnActive;
		}

		public void Close()
		{
			State = g_emZhenState.Closed;
		}

		/// <summary>
		/// Asks for someone to open it; cancels a pending close.
		/// </summary>
		public void OpenCMD()
		{
			var b = Building;
			b.RemoveCommand("ZhenAction");
			b.AddSimpleActionCommand(5, "assemble", TFMgr.Get("开阵"), "ZhenOpen", 0, null, 1, null, "ZhenAction");
			State = g_emZhenState.WaitOpen;
		}

		public void CloseCMD()
		{
			var b = Building;
			b.RemoveCommand("ZhenAction");
			b.AddSimpleActionCommand(5, "assemble", TFMgr.Get("关阵"), "ZhenClose", 0, null, 1, null, "ZhenAction");
			State = g_emZhenState.WaitClose;
		}
	}
}
