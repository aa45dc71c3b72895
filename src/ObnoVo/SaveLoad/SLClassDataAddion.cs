using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ObnoVo.SaveLoad
{
	/// <summary>
	/// Adds a save record of type T to a class: GetSaveData fills it when the object is written,
	/// LoadSaveData gets it back when the object is read.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class SLClassDataAddion<T> where T : class
	{
		[JsonProperty]
		protected T SLData;

		public abstract T GetSaveData();

		public abstract void LoadSaveData(T data);

		[OnSerializing]
		private void OnSLSerializing(StreamingContext context)
		{
			SLData = GetSaveData();
		}

		[OnSerialized]
		private void OnSLSerialized(StreamingContext context)
		{
			SLData = null;
		}

		[OnDeserialized]
		private void OnSLDeserialized(StreamingContext context)
		{
			if (SLData != null)
			{
				LoadSaveData(SLData);
			}
			SLData = null;
		}
	}
}
