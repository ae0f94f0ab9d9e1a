using System;

namespace DevOperate
{
	/// <summary>
	/// 随机函数
	/// </summary>
	public static class MyRandom
	{
		private static int seed;

		/// <summary>
		/// Returns a value in [0, i), or 0 when i is not positive.
		/// </summary>
		public static int Ramdom(int i)
		{
			if (i <= 0)
			{
				return 0;
			}
			if (seed == 0)
			{
				seed = System.Guid.NewGuid().GetHashCode();
			}
			// Random.Next is never negative, so the modulo is never negative.
			seed = new Random(seed).Next();
			return seed % i;
		}
	}
}
