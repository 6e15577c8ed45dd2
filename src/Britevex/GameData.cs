/*
 * Defines the base row type and the loader that fills the static data tables. LoadAsync runs as a
 * coroutine: it loads GameConst first, then one table per step in a fixed order. Each step asks
 * the OnLoad callback for data by name. The first exception stops the sequence and is passed to
 * OnError with the name last requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;


namespace Britevex
{
	public class GameData : IGameData
	{
		public int Id;
		public string Name;

		/// <summary>
		/// Called on each row right after deserialization and before it is indexed, so overrides
		/// can fill fields computed from the loaded ones.
		/// </summary>
		public virtual void SetDerived() { }
	}

	public class GameDataLoader
	{
		private static readonly Dictionary<string, IGameDataTable> gameDataTables = new Dictionary<string, IGameDataTable>();

		public static Dictionary<string, IGameDataTable> GameDataTables { get { return gameDataTables; } }

		private string lastDataName = string.Empty;

		public Func<string, object> OnLoad;
		public Action<string, Exception> OnError;

		public IEnumerator LoadAsync(Action<float> onProgress, bool loadForEditor = false)
		{
			var loadList = new List<Action>()
			{
				() => GameConst.Load((string)LoadData(nameof(GameConst))),
				() => LoadTable(typeof(FarmlandData)),
				() => LoadTable(typeof(CustomerData)),
				() => LoadTable(typeof(BuffData)),
				() => LoadTable(typeof(AchievementData)),
				() => LoadTable(typeof(ItemData)),
				() => LoadTable(typeof(SNSShareData)),
			};

			for (var i = 0; i < loadList.Count; ++i)
			{
				try
				{
					loadList[i]();
					// Progress is the fraction of steps done, so with seven steps the third
					// reports 3/7, about 0.43.
					onProgress(1f * (i + 1) / loadList.Count);
				}
				catch(Exception e)
				{
					// lastDataName still holds the name requested by the failing step, so the
					// error names that data.
					if (OnError != null)
						OnError.Invoke(lastDataName, e);
					yield break;
				}
				// Waits one frame between steps.
				yield return null;
			}

			lastDataName = string.Empty;
		}

		object LoadData(string name)
		{
			lastDataName = name;

			if (OnLoad != null)
				return OnLoad.Invoke(name);

			// Without a callback the result is an empty string rather than null.
			return string.Empty;
		}

		void LoadTable(Type type)
		{
			// Each data type must declare a public static Table field, and that field's declared
			// type decides which table class is created.
			var field = type.GetField("Table", BindingFlags.Public | BindingFlags.Static);
			if (field == null)
				throw new Exception(string.Format("{0}.Table is not found", type.Name));

			var instance = (IGameDataTable)Activator.CreateInstance(field.FieldType);
			// The requested name is the type name plus Table, e.g. FarmlandDataTable.
			var data = LoadData(type.Name + "Table");
			if (data == null)
				throw new Exception(string.Format("LoadData('{0}') failed.", type.Name));

			// Data of any other type leaves the table empty, yet it is still assigned and
			// registered below.
			if (data is string)
				instance.LoadText((string)data);
			else if (data is List<string>)
				instance.LoadTextList((List<string>)data);

			field.SetValue(null, instance);
			gameDataTables[type.Name] = instance;
		}
	}
}
