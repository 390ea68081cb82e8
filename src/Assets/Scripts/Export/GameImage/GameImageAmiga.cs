/*
 * Packs one animation frame into Amiga image records: either a single masked bitmap, a list of
 * vertical bob slices, a hardware sprite, or a bitmap plus a sprite. Export gets the crop
 * rectangle and palette lookup from PrepareConversion and lets a mask image or the maskless mode
 * override the rectangle. It then fills a CaldaZa.Scorpion_ImageData with blit sizes, modulos and
 * handles, and appends the pixel data to the asset bundle's byte list. Sliced modes gather runs of
 * non-empty rows into TileHit objects through ConvertSlices, and FinishSlicedMode serializes them
 * and overwrites the blit fields. The finished record is stored in compiler.ImgByteDict and passed
 * to FinishExport.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.ScorpionImage;
using BigGustave;
using Scorpion.Entities;

namespace Assets.Scripts.Export.GameImage
{
  public class GameImageAmiga : GameImage
  {
    public Png MaskImage;
    public Png FlashImage;
    public GraphicModes GfxMode;
    public Rectangle? OverrideRectangle;

    public GameImageAmiga(Png maskImage, Png flashImage, List<Color> palette, GraphicModes gfxMode, Rectangle? overrideRectangle=null)
    {
      MaskImage = maskImage;
      FlashImage = flashImage;
      GfxMode = gfxMode;
      OverrideRectangle = overrideRectangle;
    }

    public override void Export(Compiler.Compiler_Base compiler)
    {
      // Shared byte list of the asset bundle; every GfxAddr, MaskAddr, FlashAddr and sprite _data
      // below is a position in this list.
      List<byte> gfxOutput = compiler.GetAssetBundle(AssetBundleId, Functions_Drawing.BPDepth(compiler.Project.GFXMode));

      CaldaZa.Scorpion_ImageData blitzImg = new CaldaZa.Scorpion_ImageData();
      if (IsBlank)
      {
        // A blank frame gets no pixel data; WidthM1 and HeightM1 of -1 give a zero-size image.
        blitzImg.HeightM1 = blitzImg.WidthM1 = -1;
      }
      else
      {
        int wordWidth = ProjectManager.ProjectContainer.Data.SpriteWidth;
        int modulus = SourceFrame.TransparentModulus(GfxMode);

        
        /*===============================*/
        /* Prepare all conversion things */
        /*===============================*/
        var convImg = PrepareConversion(out var rect, out var paletteDictionary, false, 0, modulus, GfxMode);

        //Separate masks given from sourceFrame
        if (MaskImage != null)
          OverrideRectangle = MaskImage.EdgeRectangleMasked(SourceContainer, SourceFrame.XFlipped, Functions_Drawing.BPDepth(GfxMode));
        else if (SourceFrame.RenderType == RenderTypes.Maskless)
          OverrideRectangle = convImg.FullRectangle();

        // The override replaces the rectangle chosen by PrepareConversion. A mask image sets it to
        // the mask's opaque edges, and Maskless sets it to the whole converted image.
        if (OverrideRectangle.HasValue)
          rect = OverrideRectangle.Value;

        /*===================*/
        /* Convert the image */
        /*===================*/
        GraphicModes gfxMode = GfxMode;
        int bpDepth = Functions_Drawing.BPDepth(gfxMode);
        int mod = 2;
        // Ghost modes blit a single plane, so the depth drops to 1 and the plane count moves into
        // the modulo factor instead (depth 4 gives mod 8).
        if (SourceFrame.RenderType == RenderTypes.Ghost || SourceFrame.RenderType == RenderTypes.GhostMaskless)
        {
          mod *= bpDepth;
          bpDepth = 1;
          gfxMode = GraphicModes.BP1;
        }

        /*=================*/
        /* Set blitz image */
        /*=================*/
        blitzImg.AssetBundle = AssetBundleId;
        // WidthM1 and HeightM1 are stored minus one, so a 20x10 crop gives 19 and 9.
        blitzImg.WidthM1 = rect.Width - 1;
        blitzImg.HeightM1 = rect.Height - 1;
        blitzImg.FullHeight = (short)(rect.Height * bpDepth);
        // The width is rounded up to whole 16-pixel words, so 20 pixels give 32 pixels, which is 4
        // bytes.
        int sourceRectWidth = (rect.Width + 15) / 16 * 16;
        int sourceRectWidthBytes = sourceRectWidth / 8;
        // The height in lines goes in bits 6 and up, and the word count plus one goes in the low
        // bits. Example: 10 rows at depth 4 give FullHeight 40, and 4 bytes give 2 words + 1 = 3,
        // so BltSize is (40<<6)|3 = 2563.
        blitzImg.BltSize = (short)((blitzImg.FullHeight << 6) | (sourceRectWidthBytes / 2 + 1));
        // Screen stride minus the blitted bytes and their extra word. With 4 bytes, XFillSize 40
        // and mod 2: -(4+2) + 80 = 74.
        blitzImg.ScreenModulo = (short)(-(sourceRectWidthBytes + 2) + Compiler.Compiler_Base.Instance.ProjectContainer.XFillSize * mod);
        blitzImg.LineHeight = (byte)((rect.Width + 15) / 16 * 2);
        // The handle is negated and shifted by the crop origin, so the crop's top-left pixel lands
        // at the frame's handle.
        blitzImg.HandleX = (short)(-SourceFrame.HandleX - rect.X);
        blitzImg.HandleY = (short)(-SourceFrame.HandleY - rect.Y);

        // The fast variants are passed on as the interleaved flag for slices.
        bool fast = (SourceFrame.RenderType == RenderTypes.SlicedFast || SourceFrame.RenderType == RenderTypes.RetroAnimatorFast);
        // Slicing uses the depth of the unmodified GfxMode, not the ghost-reduced bpDepth.
        int depth = Functions_Drawing.BPDepth(GfxMode);

        //Perform image conversion, sliced or not
        var verticalTileHits = new List<TileHit>();
        var pixelSlices = new List<Functions_ByteSerialization.TileYPixels>();
        if (SourceFrame.RenderType == RenderTypes.RetroAnimator || SourceFrame.RenderType == RenderTypes.RetroAnimatorFast)
        {
          if (!SourceContainer.IsRetroAnimator)
            throw new SimpleException("Animation is not made with RetroAnimator: "+SourceContainer.ID);
          // Each animator part is scanned on its own in 16-pixel columns. Its X offset combines
          // its flipped handle, the image handle and the column position. Its rows are placed
          // through part.HandleY plus the image handle, and the part's edge rectangle origin is
          // added inside ConvertSlices.
          foreach (var part in SourceFrame.GetParts(SourceContainer))
          {
            var partRect = part.Image.EdgeRectangle(SourceContainer, part.XFlipped, modulus);
            for (int px = 0; px < partRect.Width; px += 16)
            {
              int offsetX = SourceFrame.FlipOnX(part.HandleX, part.Image.Width);
              offsetX += blitzImg.HandleX + px;
              int endX = offsetX + 15;
              int py = 0;
              // Rows with at least one opaque pixel collect in pixelSlices. A fully empty row ends
              // the current run, and ConvertSlices turns that run into one TileHit.
              for (; py < partRect.Height; py++)
              {
                bool any = false;
                var colors = new byte[16];
                var mask = new bool[16];
                for (int cx = 0; cx < 16; cx++)
                  if (px + cx >= 0 && px + cx < partRect.Width)
                  {
                    mask[cx] = paletteDictionary.TryGetIndex(part.Image, partRect.X + px + cx, partRect.Y + py, modulus, out colors[cx], part.XFlipped);
                    any = any || mask[cx];
                  }
                if (any)
                  pixelSlices.Add(new Functions_ByteSerialization.TileYPixels() { ColumnX = offsetX, Colors = colors, Mask = mask });
                else
                  ConvertSlices(verticalTileHits, offsetX, endX, py + part.HandleY + blitzImg.HandleY, pixelSlices, depth, fast, partRect.X, partRect.Y);
              }
              // Flushes a run that reaches the bottom of the part; py equals partRect.Height here.
              ConvertSlices(verticalTileHits, offsetX, endX, py + part.HandleY + blitzImg.HandleY, pixelSlices, depth, fast, partRect.X, partRect.Y);
            }
          }

          FinishSlicedMode(gfxOutput, blitzImg, fast, depth, verticalTileHits);
        }
        else if (SourceFrame.RenderType == RenderTypes.Sliced || SourceFrame.RenderType == RenderTypes.SlicedFast)
        {
          // Same column-run scan as the animator path, applied to the whole cropped frame with no
          // extra edge offsets.
          for (int px = 0; px < rect.Width; px += 16)
          {
            int py = 0;
            for (; py < rect.Height; py++)
            {
              bool any = false;
              var colors = new byte[16];
              var mask = new bool[16];
              for (int cx=0;cx<16;cx++)
                if (px+cx>=0 && px+cx<rect.Width)
                {
                  mask[cx] = paletteDictionary.TryGetIndex(convImg, rect.X+px+cx, rect.Y+py, modulus, out colors[cx], SourceFrame.XFlipped);
                  any = any || mask[cx];
                }
              if (any)
                pixelSlices.Add(new Functions_ByteSerialization.TileYPixels() { ColumnX=px, Colors=colors, Mask=mask });
              else
                ConvertSlices(verticalTileHits, px, px + 15, py, pixelSlices, depth, fast);
            }
            // Flushes the last run of the column. ConvertSlices ignores an empty pixelSlices.
            ConvertSlices(verticalTileHits, px, px+15, py, pixelSlices, depth, fast);
          }
          FinishSlicedMode(gfxOutput, blitzImg, fast, depth, verticalTileHits);
        }
        else if (SourceFrame.RenderType != RenderTypes.OnlySprite)
        {
          // Add main image to project bin
          var gfxBytes = new List<byte>();
          var maskBytes = new List<byte>();
          // Fills gfxBytes with the interleaved planes and maskBytes with the matching mask for
          // the crop rectangle.
          Functions_ByteSerialization.AddImageInterleavedMask(gfxBytes, maskBytes, paletteDictionary, convImg, MaskImage,
            gfxMode, modulus, rect, SourceFrame.XFlipped, (compiler as Compiler.Compiler_Amiga).ImageSizeLog);

          blitzImg.GfxAddr = Functions_ByteSerialization.FindOrAddRange(gfxOutput, gfxBytes, 2);
          if (SourceFrame.RenderType != RenderTypes.Maskless && SourceFrame.RenderType != RenderTypes.GhostMaskless)
          {
            // A mask is stored only for masked modes. Maskless and ghost-maskless images leave
            // MaskAddr and FlashAddr unset.
            blitzImg.MaskAddr = Functions_ByteSerialization.FindOrAddRange(gfxOutput, maskBytes, 2, true);
            // Add image to project bin
            if (FlashImage != null)
            {
              // The flash image reuses the crop rectangle and MaskImage, so it shares the main
              // mask. Only its graphic bytes are kept.
              gfxBytes.Clear(); maskBytes.Clear();
              Functions_ByteSerialization.AddImageInterleavedMask(gfxBytes, maskBytes, paletteDictionary,
                FlashImage, MaskImage,
                gfxMode, modulus, rect, SourceFrame.XFlipped, (compiler as Compiler.Compiler_Amiga).ImageSizeLog);
              blitzImg.FlashAddr = Functions_ByteSerialization.FindOrAddRange(gfxOutput, gfxBytes, 2, true);
            }
            else
              blitzImg.FlashAddr = blitzImg.MaskAddr;
          }
        }
        else
        {
          blitzImg.OnlySprite = true;
        }

        // Sprites are built for OnlySprite frames, and also for AutoSprite frames on top of the
        // bitmap made above.
        if (SourceFrame.RenderType == RenderTypes.OnlySprite || SourceFrame.RenderType == RenderTypes.AutoSprite)
        {
          List<byte> spriteBytes = new List<byte>();

          //Add a sprite
          var spriteType = AnimationStrip.SpriteTypes.Attached_16colors;
          // Attached 16-colour sprites use eight sprites from SpriteStart. Each channel type moves
          // the first palette entry on by 4 per step and limits the count. Channel_6_to_1, for
          // example, uses SpriteStart+8 and 6 sprites.
          int firstPalette = ProjectManager.ProjectContainer.Data.SpriteStart;
          int spriteCount = 8;
          if (SourceFrame.SpriteType != AnimationStrip.SpriteTypes.Attached_16colors)
          {
            spriteType = SourceFrame.SpriteType;
            switch (SourceFrame.SpriteType)
            {
              case AnimationStrip.SpriteTypes.Channel_8_to_1:
                firstPalette += 4 * 3;
                spriteCount = 8;
                break;
              case AnimationStrip.SpriteTypes.Channel_6_to_1:
                firstPalette += 4 * 2;
                spriteCount = 6;
                break;
              case AnimationStrip.SpriteTypes.Channel_4_to_1:
                firstPalette += 4;
                spriteCount = 4;
                break;
              case AnimationStrip.SpriteTypes.Channel_2_to_1:
                firstPalette += 0;
                spriteCount = 2;
                break;

            }
          }
          else if (SourceFrame.Multiplexes > 0)
            throw new SimpleException("Multiplexed sprites require a 4 color mode");
          
          // The widest allowed crop is one sprite width per sprite. Example: wordWidth 16 with
          // Channel_4_to_1 allows 64 pixels.
          var totalSpriteWidth = wordWidth * spriteCount;
          if (rect.Width > totalSpriteWidth)
          {
            string extra = $"Sprite is too wide - {SourceContainer.ID} frame {SourceContainer.FrameIndex(SourceFrame) + 1}. Width:{rect.Width} Max:{totalSpriteWidth}";
            extra += Environment.NewLine + "Consider switching this frame to a non-sprite mode (other frames in this animation can still be sprites if narrow enough).";
            if (ProjectManager.ProjectContainer.Data.SpriteWidth < 64)
              extra += Environment.NewLine + "Also consider using AGA with a wider sprite mode";
            throw new SimpleException(extra);
          }

          // A multiplexed frame must fit in a single sprite, measured on the word-rounded width.
          if (SourceFrame.Multiplexes > 0 && sourceRectWidth > wordWidth)
            throw new SimpleException("Multiplexed sprites cannot be wider than " + wordWidth + " pixels");

          Functions_ByteSerialization.AddSprite(spriteBytes, Palette, convImg, out var sprStartP, out var spriteModulo,
                  rect, SourceFrame.XFlipped, spriteType == AnimationStrip.SpriteTypes.Attached_16colors, firstPalette,
                  (compiler as Compiler.Compiler_Amiga).ImageSizeLog);

          blitzImg.Multiplexes = SourceFrame.Multiplexes;
          // Limits the count to the sprites the project has free.
          if (spriteCount > Compiler.Compiler_Base.Instance_Amiga.Project.AvailableSprites)
            spriteCount = Compiler.Compiler_Base.Instance_Amiga.Project.AvailableSprites;

          //Make sure an extra sprite isn't used up
          if (spriteType == AnimationStrip.SpriteTypes.Attached_16colors && spriteCount % 2 == 1)
            spriteCount--;
          // sprStartP comes from AddSprite; MaxSprite is what remains after it.
          blitzImg.MaxSprite = (byte)(spriteCount - sprStartP);

          // Sprite data alignment follows the sprite width in bits: 2 bytes by default, 4 for 32
          // and 8 for 64.
          int alignBytes = 2;
          if (wordWidth == 32) alignBytes = 4;
          if (wordWidth == 64) alignBytes = 8;

          CaldaZa.Scorpion_SpriteInfo spriteInfo = new CaldaZa.Scorpion_SpriteInfo()
          {
            AssetBundle = AssetBundleId
          };

          //Find the sprite
          if (SourceFrame.Multiplexes == 0)
            spriteInfo._data = Functions_ByteSerialization.FindOrAddRange(gfxOutput, spriteBytes, alignBytes, true);
          else
          {
            //No BN816s for multiplexes
            while (gfxOutput.Count % alignBytes != 0)
              gfxOutput.Add(0);
            // Multiplexed data is padded to alignment by hand and then written Multiplexes+1 times
            // back to back. _data points at the first copy.
            spriteInfo._data = gfxOutput.Count;

            for (int ix = 0; ix <= SourceFrame.Multiplexes; ix++)
              gfxOutput.AddRange(spriteBytes);
          }
          spriteInfo._height = rect.Height;
          spriteInfo._channels = sprStartP;
          spriteInfo._nextoff = spriteModulo;
          //Custom colors
          if (spriteType == AnimationStrip.SpriteTypes.Attached_16colors)
            spriteInfo._flags = -1;

          // The sprite header goes into compiler.SpriteBytes rather than gfxOutput.
          // SpriteFlashInfo shares it unless a flash image replaces it below.
          blitzImg.SpriteInfo = Functions_ByteSerialization.FindOrAddRange(compiler.SpriteBytes, Functions.GetBytes(spriteInfo, CaldaZa.Scorpion_SpriteInfo.SizeOf).ToList(), 14, true);
          blitzImg.SpriteFlashInfo = blitzImg.SpriteInfo;
          
          //Flash image
          if (FlashImage != null)
          {
            spriteBytes.Clear();
            Functions_ByteSerialization.AddSprite(spriteBytes, Palette, FlashImage, out sprStartP, out spriteModulo,
              rect, SourceFrame.XFlipped, spriteType == AnimationStrip.SpriteTypes.Attached_16colors, firstPalette,
              (compiler as Compiler.Compiler_Amiga).ImageSizeLog);

            // The flash sprite copies every header field except _data, which points at the flash
            // pixels.
            CaldaZa.Scorpion_SpriteInfo flashSpriteInfo = new CaldaZa.Scorpion_SpriteInfo
            {
              _data = Functions_ByteSerialization.FindOrAddRange(gfxOutput, spriteBytes, alignBytes, true),
              _height = spriteInfo._height,
              _channels = spriteInfo._channels,
              _nextoff = spriteInfo._nextoff,
              _flags = spriteInfo._flags,
              AssetBundle = AssetBundleId
            };
            blitzImg.SpriteFlashInfo = Functions_ByteSerialization.FindOrAddRange(compiler.SpriteBytes, Functions.GetBytes(flashSpriteInfo, CaldaZa.Scorpion_SpriteInfo.SizeOf).ToList(), 14, true);
          }

        }
        if (rect.Width < 0 || rect.Height < 0)
          throw new SimpleException("Image dimensions exception");
      }

      // The record is keyed by NumericID before FinishExport writes its bytes.
      compiler.ImgByteDict[NumericID] = blitzImg;

      FinishExport(compiler, Functions.GetBytes(blitzImg, CaldaZa.Scorpion_ImageData.SizeOf).ToList(), true);
    }

    /// <summary>
    /// MinX and MaxX give the 16-pixel column span and Y the first row of one run of non-empty
    /// rows. Height is the row count, tileBytes holds the converted graphic lists and maskBytes the
    /// run's mask.
    /// </summary>
    class TileHit
    {
      public int MinX;
      public int MaxX;
      public int Y;
      public int Height;
      public List<byte>[] tileBytes;
      public List<byte> maskBytes;
    }

    /// <summary>
    /// Builds a header followed by, for each run with rows, a Scorpion_BobSlice record and one
    /// 32-bit address per tileBytes entry. total counts only the slices written.
    /// </summary>
    private List<byte> ConvertTileHits(List<TileHit> tileHits, List<byte> gfxOutput, int bpDepth, bool isInterleaved, out int total)
    {
      total = 0;
      var outputBytes = new List<byte>();
      CaldaZa.Scorpion_BobSliceHeader header = new CaldaZa.Scorpion_BobSliceHeader()
      {
        Interleaved = isInterleaved,
        BobSliceState = 0x53425546 //'SBUF'
      };
      // Interleaved slices describe one plane per line, so the header reports depth 1 and the blit
      // height is multiplied by the depth.
      if (isInterleaved)
        header.BPDepth = 1;
      else
        header.BPDepth = (byte)bpDepth;

      outputBytes.AddRange(Functions.GetBytes(header, CaldaZa.Scorpion_BobSliceHeader.SizeOf));

      //Each hit is a vertical tile
      foreach (var tileHit in tileHits)
      {
        if (tileHit.Height <= 0)
          continue;

        // Rounded to whole words like the frame blit. A 16-pixel span gives 2 bytes, so the blit
        // width is 2.
        int sourceRectWidth = (tileHit.MaxX - tileHit.MinX + 1 + 15) / 16 * 16;
        int sourceRectWidthBytes = sourceRectWidth / 8;
        int height = tileHit.Height;
        if (isInterleaved)
          height *= bpDepth;

        CaldaZa.Scorpion_BobSlice bobSlice = new CaldaZa.Scorpion_BobSlice()
        {
          BltSize = (short)((height << 6) | (sourceRectWidthBytes / 2 + 1)),
          Height = (short)tileHit.Height,
          FullHeight = (short)(tileHit.Height * bpDepth),
          X = (short)tileHit.MinX,
          Y = (short)tileHit.Y,
          MaskAddr = Functions_ByteSerialization.FindOrAddRange(gfxOutput, tileHit.maskBytes, 2)
        };
        outputBytes.AddRange(Functions.GetBytes(bobSlice, CaldaZa.Scorpion_BobSlice.SizeOf));

        //Tiles
        for (int ic = 0; ic < tileHit.tileBytes.Length; ic++)
        {
          Functions_ByteSerialization.AddLong(outputBytes,
            Functions_ByteSerialization.FindOrAddRange(gfxOutput, tileHit.tileBytes[ic], 2));
        }
        total++;
      }

      return outputBytes;
    }

    /// <summary>
    /// Stores the slice table in the bundle and reuses Multiplexes for the slice count. It then
    /// overwrites the LineHeight, FullHeight and ScreenModulo values set in Export with values
    /// based on XFillSize.
    /// </summary>
    private void FinishSlicedMode(List<byte> gfxOutput, CaldaZa.Scorpion_ImageData blitzImg, bool isInterleaved, int bpDepth, List<TileHit> verticalTileHits)
    {
      var outputBytes= ConvertTileHits(verticalTileHits, gfxOutput, bpDepth, isInterleaved, out var total);
      blitzImg.GfxAddr = Functions_ByteSerialization.FindOrAddRange(gfxOutput, outputBytes, 2);

      blitzImg.Multiplexes = (byte)total;
      blitzImg.LineHeight = (byte)(Compiler.Compiler_Base.Instance.ProjectContainer.XFillSize * 2);
      blitzImg.FullHeight = (short)(Compiler.Compiler_Base.Instance.ProjectContainer.XFillSize * 2 * Functions_Drawing.BPDepth(GfxMode));
      if (isInterleaved)
        blitzImg.ScreenModulo = (short)(-4 + Compiler.Compiler_Base.Instance.ProjectContainer.XFillSize * 2);
      else
        blitzImg.ScreenModulo = (short)(-4 + Compiler.Compiler_Base.Instance.ProjectContainer.XFillSize * 2 * Functions_Drawing.BPDepth(GfxMode));
    }

    /// <summary>
    /// minX and maxX are the column's pixel range. y is the first row after the run, so the run
    /// starts at y minus its length (rows 3 to 7 flushed at y 8 give Y 3). edgex and edgey add the
    /// part's edge rectangle origin for animator parts.
    /// </summary>
    private void ConvertSlices(List<TileHit> verticalTileHits, int minX, int maxX, int y, List<Functions_ByteSerialization.TileYPixels> slices, int depth, bool interleaved, int edgex=0, int edgey=0)
    {
      if (slices.Count == 0)
        return;
      Functions_ByteSerialization.AddTiledGraphic(out var convertedBytes, out var convertedMask, 0, 15, slices, depth, interleaved);
      
      verticalTileHits.Add(new TileHit()
      {
        MinX = minX+edgex,
        MaxX = maxX+edgex,
        Y = y-slices.Count+edgey,
        Height = slices.Count,
        tileBytes = convertedBytes,
        maskBytes = convertedMask
      });
      // Clearing the run lets the caller start the next one in the same list.
      slices.Clear();
    }
  }
}
