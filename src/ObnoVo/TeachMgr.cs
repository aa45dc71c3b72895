/*
 * Records finished teaching task ids in a set. Init publishes the instance and Destroy clears it,
 * so Instance is null before Init and after Destroy.
 */
using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// The beginner's teaching: the tasks finished so far.
	/// </summary>
	public class TeachMgr : IManagerModule
	{
		public static TeachMgr Instance { get; private set; }

		public HashSet<int> Finished = new HashSet<int>();

		public override void Init()
		{
			Instance = this;
		}

		public void FinishTask(int id)
		{
			// HashSet.Add returns false for an id already present, so each task is logged only
			// once.
			if (Finished.Add(id))
			{
				KLog.Log(KLogLevel.Default, "Teach task finished: " + id, new object[0]);
			}
		}

		public void FinishTask(eTeachTask task)
		{
			FinishTask((int)task);
		}

		public bool IsFinished(int id)
		{
			return Finished.Contains(id);
		}

		public override void Destroy()
		{
			Instance = null;
		}
	}
}
