namespace ObnoVo
{
	/// <summary>
	/// Teaching tasks that are named; the others are finished by their number.
	/// </summary>
	public enum eTeachTask
	{
		OpenInfo = 20
	}
}
