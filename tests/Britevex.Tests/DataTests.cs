/*
 * Checks that the game's data tables load through GameDataLoader. One test boots the game,
 * requires exactly six registered table names, and looks up a known id in each table. The other
 * test feeds the loader an item table whose first record appears twice. It then checks that
 * loading stops through OnError, names that table, and leaves progress at the last value reported.
 */
using System.Linq;
using Britevex;
using UnityEngine;
using Xunit;

public class DataTests
{
    // PatchScene's data load: every table loads through GameDataLoader, with the ids the code names.
    [Fact]
    public void PatchSceneLoadsEveryTableWithTheIdsTheCodeNames() => Game.Run(LoadsEveryTable);

    static void LoadsEveryTable()
    {
        Game.Boot();
        // The keys are sorted before comparing, so registration order does not matter, but any
        // extra or missing table fails the test.
        Assert.Equal(new[] { "AchievementData", "BuffData", "CustomerData", "FarmlandData", "ItemData", "SNSShareData" },
            GameDataLoader.GameDataTables.Keys.OrderBy(k => k));
        Assert.Equal(100101001, FarmlandData.Table.Get(100101001).Id);
        Assert.Equal(400104012, BuffData.Table.Get(400104012).Id);
        Assert.Equal(GameConst.Data.NoAdChanceItemId, ItemData.Table.Get(GameConst.Data.NoAdChanceItemId).Id);
        // The cleaner id is drawn at random, so only a successful lookup is checked, not a fixed
        // id.
        Assert.NotNull(CustomerData.Table.Get(CustomerData.Table.PickRandomForCleanerId()));
        Assert.Equal(300100001, AchievementData.Table.Get(300100001).Id);
        Assert.Equal(600100001, SNSShareData.Table.Get(600100001).Id);
    }

    [Fact]
    public void ADuplicateIdStopsTheLoadThroughItsErrorPath() => Game.Run(DuplicateId);

    static void DuplicateId()
    {
        string failedAt = null;
        System.Exception error = null;
        var loader = new GameDataLoader
        {
            OnLoad = name =>
            {
                var text = ((TextAsset)Resources.Load("GameData/" + name)).text;
                if (name != "ItemDataTable") return text;
                // Takes the text from the first '{' through the first '}'. The insert below puts
                // it and a comma in front of that '{', so the first record appears twice.
                var first = text.Substring(text.IndexOf('{'), text.IndexOf('}') - text.IndexOf('{') + 1);
                return text.Insert(text.IndexOf('{'), first + ",");
            },
            OnError = (name, e) => { failedAt = name; error = e; },
        };
        var progress = 0f;
        // The loader's enumerator is driven by hand until MoveNext returns false, so the whole
        // load, including the failure, runs to its end inside this loop.
        for (var load = loader.LoadAsync(p => progress = p); load.MoveNext();) { }
        Assert.Equal("ItemDataTable", failedAt);
        Assert.Contains("Duplicate id: 500101001", error.ToString());
        // Compares the last progress value the loader reported, to three decimal places.
        Assert.Equal(5f / 7f, progress, 3);
    }
}
