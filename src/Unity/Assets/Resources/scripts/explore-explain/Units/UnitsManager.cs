/*
 * Holds a lazily created, shared UnitsManager instance obtained through Get; it has no other
 * members.
 */
namespace Explorer
{
	public class UnitsManager 
	{
		private UnitsManager() 
		{
		}
		
		private static UnitsManager instance = null;
		
		public static UnitsManager Get()
		{
			if (instance == null)
			{
				instance = new UnitsManager();
			}
	
			return instance;
		}
    }
}
