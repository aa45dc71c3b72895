namespace ObnoVo
{
	/// <summary>
	/// Who may use a building; the values are the indexes of the permission picker.
	/// </summary>
	public enum g_emBuildingPermission
	{
		All = 0,
		Disciple = 1,
		Worker = 2
	}
}
