/*
 * Builds a text .p8 cartridge, imports it into a new project folder through the editor, and checks
 * the map, tileset flags, code blocks and label image that result. Each gfx row is 8 + 8 + 8 + 104
 * = 128 hex digits. The label is 128 rows of 64 '0' and 64 'c'. The __gff__ and __map__ sections
 * give flags and tiles for the first few sprites.
 */
using System.IO;
using System.Linq;
using Xunit;

public class Pico8ImportTests
{
    [Fact]
    public void ImportingACartridgeWritesTheMapTilesetCodeAndLabel()
    {
        using (var editor = new Editor())
        {
            var gfx = Enumerable.Repeat("00000000" + "88888888" + "bbbbbbbb" + new string('0', 104), 8);
            var label = Enumerable.Repeat(new string('0', 64) + new string('c', 64), 128);
            File.WriteAllText(editor.InFolder("game.p8"), string.Join("\n", new[] {
                "pico-8 cartridge // http://www.pico-8.com", "version 41", "__lua__",
                "function _init()", " x=1", "end", "function _update()", " x+=1", "end", "__gfx__" }
                .Concat(gfx).Concat(new[] { "__label__" }).Concat(label).Concat(new[] {
                "__gff__", "00010002" + new string('0', 248), new string('0', 256),
                "__map__", "01020300" + new string('0', 248), "00000003" + new string('0', 248) })));
            // The import writes to game/game.sproject, so its folder is created first.
            Directory.CreateDirectory(editor.InFolder("game"));

            var output = editor.Run("Manager ImportPico8Project", "confirm", editor.InFolder("game.p8"), editor.InFolder("game/game.sproject"), "frames 100");
            Assert.Contains("[Success!]", output);

            var manager = Manager.Instance;
            var tiles = manager.MapDictionary["map"].Data.layers.First(l => l.name == "map").data.Tiles;
            // Map row "01020300" holds tiles 1, 2, 3, 0. These come back as 514, 515, 516 and 0: a
            // nonzero tile n becomes n + 513, and an empty tile stays 0. Tiles are indexed [x, y],
            // so the second row's "03" in column 3 is tiles[3, 1].
            Assert.Equal(new[] { 514, 515, 516, 0 }, new[] { tiles[0, 0], tiles[1, 0], tiles[2, 0], tiles[3, 0] });
            Assert.Equal(516, tiles[3, 1]);
            var solid = manager.TilesetDictionary["base"].Data.tiles.Take(4).Select(t => t.IsSolid);
            // Flags "00010002" give sprites 0 to 3 the flags 00, 01, 00, 02. Only the nonzero
            // ones, tiles 1 and 3, are solid.
            Assert.Equal(new[] { false, true, false, true }, solid);
            foreach (var id in new[] { "_init", "_update" })
                Assert.All(manager.CodeBlockDictionary[id].Data.Commands, c => Assert.True(c.Disabled));
            // Each Lua line becomes a disabled command with the line as its comment, trimmed of
            // its leading space.
            Assert.Equal("x=1", manager.CodeBlockDictionary["_init"].Data.Commands[0].Comment);
            Assert.True(File.Exists(manager.PanelDictionary["label"].ImagePath));
        }
    }
}
