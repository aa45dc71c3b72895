/*
 * Saved things as a list, stored with an integer ThingID beside it.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_THINGS
	{
		public int ThingID;
		public List<Thing> things = new List<Thing>();
	}
}
