namespace ObnoVo
{
	/// <summary>
	/// Locks the player's input while a teaching mask or the character window asks for it; locks
	/// nest.
	/// </summary>
	public class TeachExMgr : IManagerModule
	{
		public static TeachExMgr Instance { get; private set; }

		public int LockCount { get; private set; }

		public bool InputLocked
		{
			get { return LockCount > 0; }
		}

		public override void Init()
		{
			Instance = this;
			LockCount = 0;
		}

		public void LockInput()
		{
			LockCount++;
		}

		public void UnLockInput()
		{
			if (LockCount > 0)
			{
				LockCount--;
			}
		}

		public override void Destroy()
		{
			Instance = null;
		}
	}
}
