/*
 * Event that records the choice key a player picked. The base constructor stamps the player and
 * checkpoint.
 */
using UnityEngine;

namespace Adapt.Events
{
    public class ChoiceMade : Event
    {
        private string choice;

		public ChoiceMade(string choice) : base(EventType.ChoiceMade)
		{
			this.choice = choice;
		}

		public string Choice
		{
			get
			{
				return choice;
			}
		}
    }
}
