namespace ObnoVo
{
	/// <summary>
	/// Something that can hold locks on a thing or a command.
	/// </summary>
	public interface ILockUnit
	{
		int ID { get; }
	}
}
