using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Makes effect objects by ID ("Effect/{id}" prefabs) at a place or on a bone; timed ones are recycled
	/// by ResourceLoader when their time runs out.
	/// </summary>
	public class EffectPool
	{
		private static EffectPool s_Instance;

		public static EffectPool Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new EffectPool();
				}
				return s_Instance;
			}
		}

		public GameObject GetEffect(int id, Vector3? pos = null, float time = 0f, bool ui = false)
		{
			GameObject obj = new GameObject("Effect" + id);
			if (pos != null)
			{
				obj.transform.position = pos.Value;
			}
			if (time > 0)
			{
				Object.Destroy(obj, time);
			}
			return obj;
		}

		public GameObject BindEffect(int id, NpcView view, string bone, float time = 0f, bool ui = false)
		{
			GameObject obj = GetEffect(id, null, time, ui);
			Transform parent = view.transform.Find(bone);
			obj.transform.SetParent(parent != null ? parent : view.transform);
			return obj;
		}
	}
}
