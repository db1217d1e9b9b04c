/*
 * Serializable data shapes for game-state saving. GameState holds one player's state and its
 * synced flag. GameStates wraps a list so that JsonUtility can turn it into the upload body. The
 * two response classes receive the server's JSON replies for fetching and saving.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Adapt.DataTypes
{
	[System.Serializable]
	public struct GameState
	{
		public string playerId;
		public string gameState;
		public bool synced;

		public GameState(string _playerId, string _gameState, bool _synced)
		{
			playerId = _playerId;
			gameState = _gameState;
			synced = _synced;
		}
	}

	[System.Serializable]
	public struct GameStates
	{
		public List<GameState> gameStates;

		public GameStates(List<GameState> _gameStates)
		{
			this.gameStates = _gameStates;
		}
	}


	[System.Serializable]
	public class GetGameStateServerResponse
	{
		public string player;
		public string game_state;
		public string timestamp;

	}

	[System.Serializable]
	public class SaveGameStateServerResponse
	{
		public bool success;
	}
	
}
