/*
 * The games a room can be opened for: each with its id, the name the lobby shows, the options a
 * player chooses from, the range of seats and the table prefab the host spawns for a room.
 */
using System;
using System.Collections.Generic;
using Platform.Core.Rooms;
using UnityEngine;

namespace Platform.Runtime.Rooms
{
    /// <summary>Каталог игр клуба.</summary>
    [CreateAssetMenu(menuName = "Club/Game catalog")]
    public sealed class GameCatalog : ScriptableObject
    {
        [SerializeField] private List<GameEntry> _games = new List<GameEntry>();

        public int Count => _games.Count;

        public GameEntry Get(int index) => _games[index];

        public bool TryFind(GameId game, out GameEntry entry)
        {
            entry = _games.Find(candidate => candidate.Id == game.ToString());
            return entry != null;
        }
    }

    /// <summary>Одна игра каталога.</summary>
    [Serializable]
    public sealed class GameEntry
    {
        public string Id;
        public string DisplayName;
        public List<GameOptionDefinition> Options = new List<GameOptionDefinition>();
        public SeatRange Seats;

        [Tooltip("Стол игры: NetworkObject с IGameSession, его хост создаёт для каждой комнаты.")]
        public GameObject TablePrefab;

        /// <summary>The options of a room from the index of the choice made for each option.</summary>
        public GameOptions BuildOptions(int[] chosen)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < Options.Count; i++)
                pairs.Add(new KeyValuePair<string, string>(Options[i].Key, Options[i].Choices[chosen[i]].Value));
            return pairs.Count == 0 ? GameOptions.Empty : new GameOptions(pairs);
        }
    }

    /// <summary>Настройка игры и её варианты.</summary>
    [Serializable]
    public sealed class GameOptionDefinition
    {
        public string Key;
        public string Label;
        public List<GameOptionChoice> Choices = new List<GameOptionChoice>();
    }

    [Serializable]
    public sealed class GameOptionChoice
    {
        public string Label;
        public string Value;
    }

    [Serializable]
    public struct SeatRange
    {
        public int Min;
        public int Max;
    }
}
