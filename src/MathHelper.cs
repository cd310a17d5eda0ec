/*
 * Converts degrees to radians; for example, 90 gives π/2, about 1.5708.
 */
using System;

namespace MKB2.src
{
	public static class MathHelper
	{
		public static double DegreeToRadian(double degree)
		{
			return degree * Math.PI / 180;
		}
	}
}
