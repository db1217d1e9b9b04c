/*
 * Defines event payload classes that each pass a fixed Event.EventType tag to the base Event
 * constructor, keep their arguments in private fields and expose them only through getters, so a
 * payload cannot change after it is built.
 */
using UnityEngine;

namespace Adapt.Events
{
	/// <summary>
	/// Explore mode pan to event.
	/// </summary>
	public class ExploreModePanTo : Event
	{
		private string scene;
		private int x;
		/// <summary>
		/// sceneId is stored as Scene and x as X, with no range check.
		/// </summary>
		public ExploreModePanTo(string sceneId, int x) : base(Event.EventType.ExploreModePanTo)
		{
			this.scene = sceneId;
			this.x = x;
		}
		public string Scene
		{
			get { return scene; }
		}
		public int X
		{
			get { return x; }
		}
	}

	/// <summary>
	/// Mode change event. The ModeType is used .
	/// </summary>
	public class ModeChange : Event
	{
		private ModeType mode;
		public ModeChange(ModeType mode) : base(Event.EventType.ModeChanged)
		{
			this.mode = mode;
		}
		public ModeType Mode
		{
			get { return mode; }
		}
	}

	/// <summary>
	/// Session change event. The SessionType is used .
	/// </summary>
	public class SessionChange : Event
	{
		private SessionType sessionType;
		public SessionChange(SessionType sessionType) : base(Event.EventType.SessionChange)
		{
			this.sessionType = sessionType;
		}
		public SessionType Session
		{
			get { return sessionType; }
		}
	}

	/// <summary>
	/// Carries a displayed text and its speaker, tagged EventType.TextDisplayed.
	/// </summary>
	public class TextDisplayed: Event{
		private string text;
		private string saidBy;
		public TextDisplayed(string text, string saidBy) : base(Event.EventType.TextDisplayed)
		{
			// Both strings are stored as given, null included.
			this.text = text;
			this.saidBy = saidBy;
		}
		public string Text { get{ return text; } }
		public string SaidBy{ get{ return saidBy; } }
	}
}
