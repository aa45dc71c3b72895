/*
 * Save record for areas: the area list plus an integer AreaID kept beside it.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_AREAS
	{
		public int AreaID;
		public List<AreaBase> areas = new List<AreaBase>();
	}
}
