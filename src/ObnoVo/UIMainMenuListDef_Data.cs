namespace ObnoVo
{
	/// <summary>
	/// The menu entry that starts a map mode; its icon follows the cursor.
	/// </summary>
	public class UIMainMenuListDef_Data
	{
		public string Icon;
	}
}
