using System;

namespace ObnoVo
{
	/// <summary>
	/// The exception a failed assertion throws.
	/// </summary>
	public class GException : Exception
	{
		public GException(string msg) : base(msg)
		{
		}

		public static void G_Assert(bool condition, string msg = null)
		{
			if (!condition)
			{
				KLog.Err("Assert failed: " + msg);
				throw new GException(msg);
			}
		}

		/// <summary>
		/// Logs the error without throwing; returns the condition.
		/// </summary>
		public static bool G_LogProcessError(bool condition, string msg = null)
		{
			if (!condition)
			{
				KLog.Err("Process error: " + msg);
			}
			return condition;
		}
	}
}
