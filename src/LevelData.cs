/*
 * Holds a level's tile grid as BlockProperties.Type values and answers tile and pixel lookups.
 * Reads outside the grid return fixed types: solid beside or below the level, air just above it.
 * Pixel solidity is looked up through Main.block_properties.
 */
using System;
using UnityEngine;
using BlockType = BlockProperties.Type;

public class LevelData {
   protected BlockType[][] array;
   protected int width;
   protected int height;
   protected int left_edge;
   protected int right_edge;
   private BlockProperties block_properties;
   public LevelData(int[][] input_array) {
      init(input_array[0].Length, input_array.Length);
      for (int y = 0; y < height; y += 1) {
         int[] row = input_array[y];
         // A null row becomes width zeros, which are cast to block type 0 below.
         if (row == null) {
            row = new int[width];
            for (int x = 0; x < width; x += 1) {
               row[x] = 0;
            }
         }
         array[y] = new BlockType[row.Length];
         for (int x = 0; x < row.Length; x += 1) {
            array[y][x] = (BlockType)row[x];
         }
      }
      // Height and width are read back from the built rows, so width follows the first row's
      // length.
      height = array.Length;
      if (array.Length != 0) {
         width = array[0].Length;
      }

      left_edge = 0;
		right_edge = width;
		// Only this constructor narrows the readable columns, since init sets right_edge to width
		// and leaves left_edge at 0; width 30 here leaves columns 4 to 25.
		if (Main.widescreen == false) {
			left_edge = 4;
			right_edge = width - 4;
		}

   }

   public LevelData(int width, int height) {
      init(width, height);
   }

   public LevelData() {
      init(30, 17);
   }
   
   private void init(int width, int height) {
      this.height = height;
      this.width = width;
      right_edge = width;
      array = new BlockType[height][];
      for (int y = 0; y < height; y += 1) {
         array[y] = new BlockType[width];
      }
      block_properties = Main.block_properties;
   }
   
   public BlockType GetBlockAtPixel(int x, int y) {
      return GetBlock(x >> Main.TILE_SHIFT, y >> Main.TILE_SHIFT);
   }

   public BlockType GetBlock(int x, int y) {
      // Columns outside the readable range and rows below the bottom read as SOLID.
      if (x >= right_edge)
         return BlockType.SOLID;
      if (y >= height)
         return BlockType.SOLID;
      if (x < left_edge)
         return BlockType.SOLID;
      // Above the top, rows -1 to -5 read as AIR and anything higher as SOLID; for example, y = -3
      // gives AIR and y = -6 gives SOLID.
      if (y < -5)
         return BlockType.SOLID;
      if (y < 0)
         return BlockType.AIR;
      return array[y][x];
   }

   public bool IsSolidPixel(int x, int y) {
      BlockType block_type =  GetBlockAtPixel(x, y);
      return block_properties.GetProperty(block_type, BlockProperties.Property.SOLID);
   }

   public int GetWidth() {
      return width;
   }

   public int GetHeight() {
      return height;
   }
}
