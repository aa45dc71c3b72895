using System.Collections;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// A manager of the game that MainManager creates, inits, steps each frame, saves and loads.
	/// </summary>
	public abstract class IManagerModule
	{
		public abstract void Init();

		public virtual void Step(float dt)
		{
		}

		public virtual void Save(SL_GAME data)
		{
		}

		public virtual IEnumerator Load(SL_GAME data)
		{
			yield break;
		}

		public virtual void AfterLoad(SL_GAME data)
		{
		}

		public virtual void AfterLoad2(SL_GAME data)
		{
		}

		public abstract void Destroy();
	}
}
