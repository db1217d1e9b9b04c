/*
 * JSON shape of the sync reply. The engine flags the listed event ids as synced.
 */
using Adapt.Events;
using UnityEngine;

namespace Adapt.DataTypes
{
	[System.Serializable]
	public class SyncServerResponse
	{

		public bool success;
		public int[] synced_event_ids;

	}
}
