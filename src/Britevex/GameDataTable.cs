/*
 * A generic table of rows keyed by Id. Loading clears the table and deserializes rows from one
 * JSON array or a list of JSON texts. It calls SetDerived on each row, indexes it, and finally
 * calls OnLoad so subclasses can build their own lookups. Get then finds rows through the
 * id-to-index map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Britevex
{
	public class GameDataTable<T> : IGameDataTable where T : GameData, new()
	{
		/// <summary>
		/// Maps each Id to its position in values; the two are only ever changed together.
		/// </summary>
		private readonly Dictionary<int, int> table = new Dictionary<int, int>();
		private readonly List<T> values = new List<T>();

		public string GameDataName { get { return typeof(T).Name; } }
		public string TableName { get { return typeof(T).Name + "Table"; } }

		public List<T> DataList { get { return values; } }

		public void LoadText(string jsonText)
		{
			table.Clear();
			values.Clear();

			var jArray = JArray.Parse(jsonText);
			foreach (var jToken in jArray)
			{
				// Comment tokens in the array are skipped rather than deserialized.
				if (jToken.Type == JTokenType.Comment)
					continue;

				T data;
				using (var reader = new JTokenReader(jToken))
				{
					data = GameDataJsonSerializer.Deserialize<T>(reader);
					data.SetDerived();
				}

				try
				{
					// The index is added to first, so a duplicate Id throws before the row is
					// appended and values keeps only the rows before it.
					table.Add(data.Id, values.Count);
					values.Add(data);
				}
				catch (Exception e)
				{
					throw new Exception("Duplicate id: " + data.Id, e);
				}
			}

			OnLoad();
		}

		public void LoadTextList(List<string> jsonTextList)
		{
			table.Clear();
			values.Clear();

			foreach (var jsonText in jsonTextList)
			{
				var data = GameDataJsonSerializer.Deserialize<T>(jsonText);
				data.SetDerived();

				try
				{
					table.Add(data.Id, values.Count);
					values.Add(data);
				}
				catch (Exception e)
				{
					throw new Exception("Duplicate id: " + data.Id, e);
				}
			}

			OnLoad();
		}

		public string SaveText()
		{
			// Sorts a copy by Id, leaving values in load order.
			var tempList = new List<T>(values);
			tempList.Sort((a0, a1) => a0.Id.CompareTo(a1.Id));
			return GameDataJsonSerializer.Serialize(tempList);
		}

		public void SaveTextList(List<int> idList, List<string> textList)
		{
			var tempList = new List<T>(values);
			tempList.Sort((a0, a1) => a0.Id.CompareTo(a1.Id));

			foreach (var value in tempList)
			{
				idList.Add(value.Id);
				textList.Add(GameDataJsonSerializer.Serialize(value));
			}
		}

		/// <summary>
		/// Builds a new list on every access.
		/// </summary>
		public List<GameData> GameDataList { get { return values.Cast<GameData>().ToList(); } }

		/// <summary>
		/// Rebuilds the index from the given rows without calling SetDerived or OnLoad. A row that
		/// is not a T throws on the cast.
		/// </summary>
		public void Reload(List<GameData> gameDataList)
		{
			table.Clear();
			values.Clear();

			foreach (var gameData in gameDataList)
			{
				var data = (T)gameData;
				try
				{
					table.Add(data.Id, values.Count);
					values.Add(data);
				}
				catch (Exception e)
				{
					throw new Exception("Duplicate id: " + data.Id, e);
				}
			}
		}

		public T Get(int id)
		{
			int index;
			if (table.TryGetValue(id, out index))
				return values[index];

			// An unknown id gives null.
			return null;
		}

		protected virtual void OnLoad() { }
	}
}
