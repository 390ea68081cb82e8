/*
 * Turns one frame into a list of sprite subframes for the Mega Drive build. Each part is cut into
 * strips 32 rows high. Each strip is scanned left to right, skipping empty pixel columns, and each
 * piece of up to 4x4 tiles of 8x8 is trimmed to its non-empty tiles. Pattern numbers come from the
 * streamed pattern list, the project patterns or a linked map, chosen by Streamed and LinkedMap.
 * The image header and subframe records are then written. For linked maps, each record's position
 * is registered with the compiler after FinishExport returns the base address.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.ScorpionImage;
using BigGustave;
using Scorpion.Entities;

namespace Assets.Scripts.Export.GameImage
{
  public class GameImageMegaDrive : GameImage
  {
    public override void Export(Compiler.Compiler_Base compiler)
    {
      const int hwSpriteWidth = 8;
      const int hwSpriteHeight = 32;

      // The tile limits are 1 tile wide minimum and 4 tiles maximum in each direction.
      const int minHwTileSize = hwSpriteWidth/8;
      const int maxHwTileSize = hwSpriteHeight/8;

      const bool trimSprite = true;

      List<CaldaZa.Scorpion_ImageData_Subframe_MD> subframes = new List<CaldaZa.Scorpion_ImageData_Subframe_MD>();
      // A linkedMap of 0 selects project-wide sprite patterns below.
      double d; VM.VM_Constant.TryParse(SourceContainer.LinkedMap, out d);
      int linkedMap = (int)d;

      CaldaZa.Scorpion_ImageData_MD blitzImg = new CaldaZa.Scorpion_ImageData_MD
      {
        Streamed = SourceContainer.Streamed
      };
      if (IsBlank)
        blitzImg.FullWidth = -1;
      else
      {
        /*===============================*/
        /* Prepare all conversion things */
        /*===============================*/
        PrepareConversion(out var rect, out var paletteDictionary, true, SourceFrame.PaletteLine*16, 16, GraphicModes.BP4);


        /*===================*/
        /* Convert the image */
        /*===================*/
        if (!SourceContainer.IsRetroAnimator)
        {
          // Animator frames keep a zero handle because part offsets are placed through the retro
          // offsets below.
          blitzImg.HandleX = (short)(-SourceFrame.HandleX - rect.X);
          blitzImg.HandleY = (short)(-SourceFrame.HandleY - rect.Y);
        }
        blitzImg.FullWidth = (short)rect.Width;
        blitzImg.FullHeight = (short)rect.Height;

        CaldaZa.Scorpion_ImageData_Subframe_MD prevSubf = null;
        foreach (var part in SourceFrame.GetParts(SourceContainer))
        {
          var partRect = part.Image.EdgeRectangle(SourceContainer, false, 16);

          // The strip count is rounded up, so 70 rows give 3 strips. stripHeight counts all rows
          // left from the strip start (70, 38, 6) and is clipped to 32 where used.
          int heightTiles = (partRect.Height + hwSpriteHeight - 1) / hwSpriteHeight;

          for (int stripIndex = 0; stripIndex < heightTiles; stripIndex++)
          {
            int stripHeight = partRect.Height - (stripIndex * hwSpriteHeight);

            //Vertical loop
            int sourceX = 0;
            while (sourceX < partRect.Width)
            {
              // Tests the single pixel column sourceX down the strip. An empty column moves the
              // start right by one pixel.
              if (trimSprite)
              {
                bool any = false;
                for (int cx = 0; cx < Math.Min(hwSpriteHeight, stripHeight); cx++)
                {
                  int px = sourceX + partRect.X;
                  int py = stripIndex * hwSpriteHeight + cx + partRect.Y;
                  if (paletteDictionary.TryGetIndex(part.Image, px, py, 16, out _))
                  {
                    any = true;
                    break;
                  }
                }
                if (!any)
                {
                  sourceX+=1;
                  continue;
                }
              }

              // The tile count is rounded up from the remaining pixels and capped at 4. Example:
              // 20 pixels left give 3 tiles.
              int subWidth = Math.Min((partRect.Width - sourceX + 7) / 8, maxHwTileSize);
              int subHeight = Math.Min((stripHeight + 7) / 8, maxHwTileSize); //User input CANNOT modify the height (at this level)
              subWidth = Math.Max(subWidth, minHwTileSize);
              subHeight = Math.Max(subHeight, minHwTileSize);
              List<int>[,] subPixelsX = new List<int>[subWidth, subHeight];

              //Prepare tile conversion
              int eastMost = -1;
              int southMost = -1;
              int westMost = int.MaxValue;
              int northMost = int.MaxValue;
              // Reads every tile as 64 palette indices row by row, with 0 for transparent pixels.
              // It also records the smallest and largest tile column and row that hold any opaque
              // pixel.
              for (int cy = 0; cy < subHeight; cy++)
                for (int cx = 0; cx < subWidth; cx++)
                {
                  var pixelsX = new List<int>();
                  for (int ccy = 0; ccy < hwSpriteWidth; ccy++)
                    for (int ccx = 0; ccx < hwSpriteWidth; ccx++)
                    {
                      int px = sourceX + cx * 8 + ccx + partRect.X;
                      int py = stripIndex * hwSpriteHeight + cy * 8 + ccy + partRect.Y;
                      if (paletteDictionary.TryGetIndex(part.Image, px, py, 16, out var c))
                      {
                        eastMost = Math.Max(eastMost, cx);
                        southMost = Math.Max(southMost, cy);
                        westMost = Math.Min(westMost, cx);
                        northMost = Math.Min(northMost, cy);
                        pixelsX.Add(c);
                      }
                      else
                      {
                        pixelsX.Add(0);
                      }
                    }
                  subPixelsX[cx, cy] = pixelsX;
                }

              if (!trimSprite)
              {
                westMost = 0;
                eastMost = subWidth - 1;
                northMost = 0;
                southMost = subHeight - 1;
              }

              //Add total sprite to buffer
              if (eastMost == -1)
                throw new SimpleException("Could not generate sprite??");
              // Narrows the piece to the bounding tiles found above.
              subWidth = eastMost - westMost + 1;
              subHeight = southMost - northMost + 1;

              List<List<int>> trimmedSubPixelsX = new List<List<int>>();
              // Tiles are listed column by column (x outer, y inner) for the pattern lookups.
              for (int cx = westMost; cx <= eastMost; cx++)
                for (int cy = northMost; cy <= southMost; cy++)
                  trimmedSubPixelsX.Add(subPixelsX[cx, cy]);

              int retroX = 0;
              int retroY = 0;
              if (SourceContainer.IsRetroAnimator)
              {
                retroX = partRect.X;
                retroY = partRect.Y;
              }

              CaldaZa.Scorpion_ImageData_Subframe_MD subframe = new CaldaZa.Scorpion_ImageData_Subframe_MD
              {
                Size = (ushort) ((subWidth - 1) << 2 | (subHeight - 1)),
                DeltaX = (short) (part.HandleX + retroX),
                DeltaY = (short)(part.HandleY + (northMost * 8) + retroY),
                PatternCount = (ushort)(subWidth * subHeight)
              };
              subframe.DeltaX = SourceFrame.FlipOnX(subframe.DeltaX, part.Image.Width);
              // FlipOnX is applied before the trimmed left tiles are added back.
              subframe.DeltaX = (short)(subframe.DeltaX + westMost * 8);

              //Find this sprite in project
              if (SourceContainer.Streamed)
                subframe.Pattern = (ushort)trimmedSubPixelsX.FindSpritePattern((compiler as Compiler.Compiler_MegaDrive).MD_StreamedPatterns);
              else if (linkedMap == 0)
                subframe.Pattern = (ushort) (compiler as Compiler.Compiler_MegaDrive).FindProjectSpritePatterns(trimmedSubPixelsX);
              else
                (compiler as Compiler.Compiler_MegaDrive).FindMapSpritePatterns(trimmedSubPixelsX, linkedMap, subframe);

              //Animator edge px
              if (part.XFlipped)
              {
                //Doesn't care what eastmost was before trim
                subframe.DeltaX = (short) (subframe.DeltaX + (partRect.Width - sourceX - subWidth * 8));
              }
              else
              {
                subframe.DeltaX = (short)(subframe.DeltaX + sourceX);
              }
              subframe.DeltaX = (short) (subframe.DeltaX + 128);
              subframe.DeltaY = (short)(subframe.DeltaY + (128 + stripIndex * hwSpriteHeight));

              if (SourceContainer.Streamed)
              {
                // Streamed subframes hold a byte offset of 32 bytes per pattern, and Pattern is
                // cleared before the flag bits are added.
                subframe.PatternOffset = subframe.Pattern * 32;
                subframe.Pattern = 0;
              }

              // The palette line goes in bits 13 and up. 0x8000 is set for high priority and
              // 0x0800 for flipped parts.
              subframe.Pattern = (ushort)(subframe.Pattern | (SourceFrame.PaletteLine << 13));
              if (SourceFrame.HighPriority)
                subframe.Pattern = (ushort)(subframe.Pattern | 0x8000);
              if (part.XFlipped)
                subframe.Pattern = (ushort) (subframe.Pattern | 0x0800);

              //Merge if same above path
              if (prevSubf != null && prevSubf.PatternOffset + prevSubf.PatternCount * 32 == subframe.PatternOffset)
              {
                var temp = subframe.PatternCount;
                subframe.PatternCount = (short)-prevSubf.PatternCount;
                prevSubf.PatternCount += (short)temp;
              }
              else if (SourceContainer.Streamed)
              {
                // Only streamed subframes that were not merged become the merge candidate.
                prevSubf = subframe;
              }

              subframes.Add(subframe);
              // Moves past the skipped left tiles and the tiles just emitted.
              sourceX += (westMost * 8) + subWidth * 8;
            }
          }
        }
        blitzImg.SubframeCount = (byte)subframes.Count();
      }
      var bankBytes = new List<byte>();
      bankBytes.AddRange(Functions.GetBytes(blitzImg, CaldaZa.Scorpion_ImageData_MD.SizeOf));

      var patternAddrs = new List<int>();
      // For linked maps, each subframe's offset within bankBytes is recorded so that the base
      // address from FinishExport can be added.
      bool needsMapCheck = (SourceContainer.Streamed == false && linkedMap != 0);
      foreach (var subframe in subframes)
      {
        if (needsMapCheck)
          patternAddrs.Add(bankBytes.Count);
        bankBytes.AddRange(Functions.GetBytes(subframe, CaldaZa.Scorpion_ImageData_Subframe_MD.SizeOf));
      }     

      int addr = FinishExport(compiler, bankBytes, needsMapCheck);
      foreach (var pattern in patternAddrs)
        (compiler as Compiler.Compiler_MegaDrive).RequestMapSubframes(linkedMap).Add(pattern + addr);
    }
  }
}
