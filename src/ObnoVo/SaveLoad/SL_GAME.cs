using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo.SaveLoad
{
	/// <summary>
	/// One save file: every module writes its part in Save and reads it back in Load.
	/// </summary>
	public class SL_GAME
	{
		public float Version;
		public SL_World World;
		public SL_JOBS Jobs;
		public List<int[]> HotNpc;
		public SL_EVENTDRIVER EventDriver;
		public SL_ESOTERICAL Esoterica;
		public SL_FABAOS Fabao;
		public SL_PlACE Place;
		public SchoolMgr School;
	}
}
