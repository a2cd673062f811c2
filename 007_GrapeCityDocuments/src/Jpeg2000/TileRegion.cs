/*
 * Records a region's position and size at a decomposition level along with its grid coordinates,
 * and allocates the outer per-subband block arrays. A level 0 region gets one slot and any other
 * level gets four.
 */
namespace GrapeCity.Documents.Jpeg2000
{
	internal class TileRegion
	{
		public int GridUlx;

		public int GridUly;

		public int GridWidth;

		public int GridHeight;

		public int Ulx;

		public int Uly;

		public int Width;

		public int Height;

		public int Level;

		public blm[][][] Blocks;

		public int[] BlockCounts;

		public TileRegion(int level, int ulx, int uly, int width, int height, int gridUlx, int gridUly, int gridWidth, int gridHeight)
		{
			Level = level;
			Ulx = ulx;
			Uly = uly;
			Width = width;
			Height = height;
			GridUlx = gridUlx;
			GridUly = gridUly;
			GridWidth = gridWidth;
			GridHeight = gridHeight;
			// The inner block arrays stay null; only the outer slots are allocated here.
			if (level == 0)
			{
				Blocks = new blm[1][][];
				BlockCounts = new int[1];
			}
			else
			{
				Blocks = new blm[4][][];
				BlockCounts = new int[4];
			}
		}

		/// <summary>
		/// Changes only the coordinates and level. Blocks and BlockCounts keep the slot count set
		/// by the constructor, so moving between level 0 and another level does not resize them.
		/// </summary>
		public void SetRegion(int level, int ulx, int uly, int width, int height, int gridUlx, int gridUly, int gridWidth, int gridHeight)
		{
			Level = level;
			Ulx = ulx;
			Uly = uly;
			Width = width;
			Height = height;
			GridUlx = gridUlx;
			GridUly = gridUly;
			GridWidth = gridWidth;
			GridHeight = gridHeight;
		}

		public override string ToString()
		{
			return $"ulx={Ulx},uly={Uly},w={Width},h={Height},rgulx={GridUlx},rguly={GridUly},rgw={GridWidth},rgh={GridHeight}";
		}
	}
}
