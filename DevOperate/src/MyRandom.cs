using System;

namespace DevOperate
{
	/// <summary>
	/// 随机函数
	/// </summary>
	public static class MyRandom
	{
		private static Random random;

		/// <summary>
		/// Returns a value in [0, max), or 0 when max is not positive.
		/// </summary>
		public static int Ramdom(int max)
		{
			if (max <= 0)
			{
				return 0;
			}
			if (random == null)
			{
				random = new Random(System.Guid.NewGuid().GetHashCode());
			}
			return random.Next(max);
		}
	}
}
