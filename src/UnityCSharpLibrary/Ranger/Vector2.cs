/*
 * A plain pair of doubles with no operations of its own.
 */
namespace Ranger
{
	public struct Vector2
	{
		public double x;
		public double y;

		public Vector2(double x, double y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
