/*
 * Event that holds the choice keys shown together. The array is kept by reference, and the engine
 * refuses an empty one.
 */
using UnityEngine;

namespace Adapt.Events
{
    public class ChoicesDisplayed : Event
    {
        private string[] choices;

		public ChoicesDisplayed(string[] choices) : base(EventType.ChoicesDisplayed)
		{
			this.choices = choices;
		}

		public string[] Choices
		{
			get
			{
				return choices;
			}
		}
    }
}
