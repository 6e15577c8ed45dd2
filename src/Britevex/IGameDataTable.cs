/*
 * Declares the contract for a game data table: names, the loaded GameData rows, loading and saving
 * as text, and reloading from a row list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Britevex
{
    public interface IGameDataTable
    {
        string GameDataName { get; }
        string TableName { get; }
        List<GameData> GameDataList { get; }
        void LoadText(string jsonText);
        void LoadTextList(List<string> jsonTextList);
        string SaveText();
        void SaveTextList(List<int> idList, List<string> textList);
        void Reload(List<GameData> gameDataList);
    }
}
