using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Extra behaviour of a working building, named by its def (Building.Helper).
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingHelper
	{
		[JsonProperty]
		public int BuildingID;

		public BuildingThing Building
		{
			get { return ThingMgr.Instance.FindThingByID(BuildingID) as BuildingThing; }
		}

		public void Init(BuildingThing b)
		{
			BuildingID = b.ID;
		}

		public virtual void Step(float dt)
		{
		}

		public virtual void OnPutDown()
		{
		}
	}
}
