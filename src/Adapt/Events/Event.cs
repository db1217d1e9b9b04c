/*
 * Base class for logged events. The protected constructor stamps each event with the engine's
 * current player and checkpoint ids at the moment it is created. The engine instance must
 * therefore exist first, and later changes to the ids do not affect events that were already
 * built.
 */
using UnityEngine;

namespace Adapt.Events
{
    public class Event
    {
		public enum EventType
		{
			SessionChange,
			ModeChanged,
			TextDisplayed,
			ChoiceMade,
			ChoicesDisplayed,
			ExploreModePanTo
		}
		
		protected string playerId;
		protected string checkpointId;
		protected EventType eventType;

		protected Event(EventType eventType)
		{
			this.playerId = AssessmentEngine.instance.PlayerId;
			this.eventType = eventType;
			this.checkpointId = AssessmentEngine.instance.CheckpointId;
		}

		public string PlayerId
		{
			get
			{
				return playerId;
			}
		}

		public string Checkpoint
		{
			get
			{
				return checkpointId;
			}
		}

		public EventType Type
		{
			get
			{
				return eventType;
			}
		}
		

    }
}
