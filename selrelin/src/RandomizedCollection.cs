/*
 * Deals out items at random with no repeats until each has come out once, then starts a new round
 * over the full set.
 */
using System;
using System.Collections;

namespace selrelin
{
	/// <summary>
	/// Kind of like a stack, but retrieves random elements
	/// </summary>
	internal class RandomizedCollection
	{
		ArrayList orgCollection;
		IList tmpCollection;
		Random random;

		public RandomizedCollection() : this(new ArrayList()) {
		}

		public RandomizedCollection(ICollection collection) {
			orgCollection = new ArrayList(collection);
			resetTmpCollection();
			random = new Random();
		}

		public void Add(object item) {
			orgCollection.Add(item);
			// New items also join the current round.
			tmpCollection.Add(item);
		}

		public object GetRandomItem() {
			// When a round is used up, it refills from every item. If nothing was ever added, the
			// refill is empty too and indexing throws ArgumentOutOfRangeException.
			if (tmpCollection.Count == 0)
				resetTmpCollection();

			int nextIndex = random.Next(tmpCollection.Count);
			object item = tmpCollection[nextIndex];
			tmpCollection.RemoveAt(nextIndex);
			return item;
		}

		private void resetTmpCollection() {
			tmpCollection = new ArrayList(orgCollection);
		}
	}
}
