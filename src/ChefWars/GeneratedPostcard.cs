/*
 * Pairs a postcard record with the capped success percentage that TravelManager computed for it.
 */
using SafetyNet;

namespace ChefWars
{
	public class GeneratedPostcard
	{
		public Postcard postcard;
		public int successChance;

		#region Constructor

		public GeneratedPostcard(Postcard postcard, int successChance)
		{
			this.postcard = postcard;
			this.successChance = successChance;
		}

		#endregion
	}
}
