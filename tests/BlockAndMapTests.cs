/*
 * Checks the block, map, tileset and asset bundle screens by writing PNG and Tiled files into the
 * project folder, driving the editor with command strings and reading back what it saved.
 * WriteTiles paints test images in 16-pixel tiles coloured from TileColours. WriteMap writes a 2×2
 * map whose Blocks tileset starts at gid 257, so a cell value addresses a block tile directly.
 * Results are read from the Manager dictionaries or by parsing the written files with JObject and
 * XDocument.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class BlockAndMapTests
{
    /// <summary>
    /// Tile number n in a layout is painted TileColours[n], so layouts may only use 0 to 2.
    /// </summary>
    static readonly Color[] TileColours = { Color.Red, Color.Lime, Color.Blue };

    /// <summary>A project with its startup codeblock, opened in the editor.</summary>
    static void OpenProject(Editor editor)
    {
        File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"amiga_ocs\", \"StartupCodeBlock\": \"startup\" }");
        File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [] }");
        editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"));
    }

    /// <summary>An image of 16×16 tiles, each of the colour its number names (a white diagonal in each).</summary>
    static void WriteTiles(string path, int[,] layout)
    {
        // The first layout index is the column and the second the row, so new[,] { { 0 }, { 1 } }
        // is two tiles side by side. Every pixel with x % 16 == y % 16 is white, so pixel 1 of a
        // tile's top row keeps the tile colour.
        using (var bitmap = new Bitmap(layout.GetLength(0) * 16, layout.GetLength(1) * 16, PixelFormat.Format32bppArgb))
        {
            for (var x = 0; x < bitmap.Width; x++)
                for (var y = 0; y < bitmap.Height; y++)
                    bitmap.SetPixel(x, y, x % 16 == y % 16 ? Color.White : TileColours[layout[x / 16, y / 16]]);
            bitmap.Save(path, ImageFormat.Png);
        }
    }

    /// <summary>A 2×2 map made in Tiled: its blocks layer holds the given cells.</summary>
    static void WriteMap(string path, string blocks)
    {
        // The Actors tileset starts at gid 1 and Blocks at 257, and the events object group is
        // left empty for the event test to fill.
        File.WriteAllText(path, "<map version=\"1.2\" orientation=\"orthogonal\" width=\"2\" height=\"2\" tilewidth=\"16\" tileheight=\"16\">"
            + "<tileset firstgid=\"1\" source=\"Actors.tsx\"/><tileset firstgid=\"257\" source=\"Blocks.tsx\"/>"
            + "<layer id=\"1\" name=\"blocks\" width=\"2\" height=\"2\"><data encoding=\"csv\">\n" + blocks + "\n</data></layer>"
            + "<objectgroup id=\"2\" name=\"events\"/></map>");
    }

    [Fact]
    public void BlocksAreCreatedCopiedAndKeptWhileAMapUsesTheirTile()
    {
        using (var editor = new Editor())
        {
            // A single red tile.
            WriteTiles(editor.InFolder("brick.png"), new[,] { { 0 } });
            OpenProject(editor);
            // newblock takes the image, then the block file. The tile id is set on brick before it
            // is copied, and frames 200 lets the files be saved.
            editor.Run("BlockManager DoAction newblock", editor.InFolder("brick.png"), editor.InFolder("brick.block"),
                "BlockManager SetValue tileid 3",
                "BlockManager DoAction copyblock", editor.InFolder("brick2.block"),
                "frames 200");

            var brick = JObject.Parse(File.ReadAllText(editor.InFolder("brick.block")));
            Assert.Equal(3, (int)brick["TileID"]);
            Assert.Equal("brick.png", (string)brick["BlockImagePath"]);
            // The copy has TileID 0, not brick's 3.
            Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(editor.InFolder("brick2.block")))["TileID"]);

            // Tile 3 of the blocks tileset is gid 257 + 3.
            WriteMap(editor.InFolder("level.tmx"), "0,260,\n0,0");
            // The refresh loads the map, each delete is followed by confirm, and only brick2's
            // delete reaches the warning and goes through.
            var output = editor.Run("Manager RefreshData", "BlockManager SetValue selectedblock brick", "BlockManager DoAction deleteblock", "confirm",
                "BlockManager SetValue selectedblock brick2", "BlockManager DoAction deleteblock", "confirm");

            Assert.Contains("[Error] Cannont delete, block is still present in level level", output);
            Assert.True(File.Exists(editor.InFolder("brick.block")));
            Assert.Contains("[Warning] Are you sure you wish to delete brick2", output);
            Assert.False(File.Exists(editor.InFolder("brick2.block")));

            // with the filter hiding every block, nothing is selected: the block actions and Up do nothing
            Assert.DoesNotContain("Exception", editor.Run("BlockManager SetValue filter zzz", "BlockManager DoAction copyblock", "BlockManager DoAction renameblock",
                "BlockManager DoAction deleteblock", "BlockManager DoAction editimage", "BlockManager DoAction changeimage", "key UpArrow"));
            // brick survives all the filtered actions.
            Assert.True(File.Exists(editor.InFolder("brick.block")));
        }
    }

    [Fact]
    public void GenerateFromPngKeepsTheUniqueTilesAndNewMapNeedsATileset()
    {
        using (var editor = new Editor())
        {
            // Four columns and two rows: the top row is 0,1,0,1 and the bottom row 1,0,2,0, giving
            // three distinct tiles.
            WriteTiles(editor.InFolder("level.png"), new[,] { { 0, 1 }, { 1, 0 }, { 0, 2 }, { 1, 0 } });
            OpenProject(editor);

            // The refusal comes before any dialog, since no tileset exists yet.
            var refused = editor.Run("MapManager DoAction newmap", "confirm");
            Assert.Contains("[No tilesets!] Please create a tileset before you create a map", refused);

            // generatefrompng takes the source image, then the map file.
            editor.Run("MapManager DoAction generatefrompng", editor.InFolder("level.png"), editor.InFolder("level.tmx"));

            var map = Manager.Instance.MapDictionary["level"].Data;
            Assert.Equal("level.tileset.tsx", map.tilesets[2].source);
            var cells = map.layers.First(l => l.name == "map").data.Tiles;
            // i % 4 is the column and i / 4 the row, so the eight values are the two rows in
            // order. Each cell is 513 plus the colour index; for example, the blue tile at column
            // 2, row 1 gives 515.
            Assert.Equal(new[] { 513, 514, 513, 514, 514, 513, 515, 513 }, Enumerable.Range(0, 8).Select(i => cells[i % 4, i / 4]));
            using (var tileset = new Bitmap(editor.InFolder("level.tileset.png")))
            {
                for (var tile = 0; tile < 3; tile++)
                    Assert.Equal(TileColours[tile].ToArgb(), tileset.GetPixel(tile * 16 + 1, 0).ToArgb());
                // Pixel 49 of the top row, in a fourth tile position, has alpha 0, so only the
                // three unique tiles are painted.
                Assert.Equal(0, tileset.GetPixel(3 * 16 + 1, 0).A);
            }

            // newmap now asks which tileset to use, answered with level, then asks for the file.
            editor.Run("MapManager DoAction newmap", "pick level", editor.InFolder("field.tmx"));
            var field = Manager.Instance.MapDictionary["field"].Data;
            Assert.Equal("level.tileset.tsx", field.tilesets[2].source);
            // The cell at 63,63 holding 513 shows the new map has at least 64 cells each way and
            // uses the tileset's first tile there.
            Assert.Equal(513, field.layers[0].data.Tiles[63, 63]);
        }
    }

    [Fact]
    public void MapEventsAreWrittenToTheEventsObjectGroup()
    {
        using (var editor = new Editor())
        {
            OpenProject(editor);
            // Every cell is zero.
            WriteMap(editor.InFolder("level.tmx"), "0,0,\n0,0");
            // The second event is made and deleted at once, so exactly one object should be saved;
            // frames 200 lets the map be written.
            editor.Run("Manager RefreshData", "MapManager SetValue selectedmapid level",
                "MapManager DoAction newevent", "MapManager SetRectangle selectedevent 16,0,100,100", "MapManager SetValue eventonenter startup",
                "MapManager DoAction newevent", "MapManager DoAction deleteevent",
                "frames 200");

            var events = XDocument.Load(editor.InFolder("level.tmx")).Root.Elements("objectgroup").Single(g => (string)g.Attribute("name") == "events");
            var evt = events.Elements("object").Single();
            // The values match the requested 100×100 rectangle cut to the 32×32 map: starting at x
            // 16 leaves 16 pixels of width, and the height shrinks to 32.
            Assert.Equal(new[] { "16", "0", "16", "32" }, new[] { "x", "y", "width", "height" }.Select(a => (string)evt.Attribute(a)));
            // onenter is stored as an object property holding the codeblock name.
            Assert.Equal("startup", (string)evt.Descendants("property").Single(p => (string)p.Attribute("name") == "onenter").Attribute("value"));
        }
    }

    [Fact]
    public void TilesetsAndAssetBundlesAreCreatedAndRenamed()
    {
        using (var editor = new Editor())
        {
            // Two tiles side by side.
            WriteTiles(editor.InFolder("rocks.png"), new[,] { { 0 }, { 1 } });
            // The sub folder must exist before the rename writes into it.
            Directory.CreateDirectory(editor.InFolder("sub"));
            OpenProject(editor);
            // Each action is followed by its file dialog's answer, and frames 200 lets the new
            // asset bundle be saved before it is renamed.
            editor.Run("MapManager DoAction newtileset", editor.InFolder("rocks.png"), editor.InFolder("rocks.tileset.tsx"),
                "MapManager DoAction renametileset", editor.InFolder("sub/pebbles.tileset.tsx"),
                "MapManager DoAction newassetbundle", editor.InFolder("forest.assetbundle"),
                "frames 200",
                "MapManager DoAction renameassetbundle", editor.InFolder("dunes.assetbundle"),
                "frames 200", "Manager RefreshData");

            Assert.False(File.Exists(editor.InFolder("rocks.tileset.tsx")));
            var pebbles = Manager.Instance.TilesetDictionary["pebbles"];
            // After the move into sub, the image path is rewritten relative to the new tileset
            // file.
            Assert.Equal("../rocks.png", pebbles.Data.image.source);
            Assert.Equal(2, pebbles.Data.tilecount);
            // Only the renamed bundle remains, and its old file is gone.
            Assert.Equal(new[] { "dunes" }, Manager.Instance.AssetBundleDictionary.Keys);
            Assert.False(File.Exists(editor.InFolder("forest.assetbundle")));
        }
    }
}
