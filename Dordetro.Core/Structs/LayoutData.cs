/*
 * Immutable value holding a layout's visible child count, cell size, and row and column counts.
 */
using Xamarin.Forms;

namespace Dordetro.Core.Structs 
{
    public struct LayoutData
    {
        public int VisibleChildCount { get; private set; }
        public Size CellSize { get; private set; }
        public int Rows { get; private set; }
        public int Columns { get; private set; }

        /// <summary>
        /// Setters are private, so values are fixed once this constructor runs.
        /// </summary>
        public LayoutData(int visibleChildCount, Size cellSize, int rows, int columns)
        {
            this.VisibleChildCount = visibleChildCount;
            this.CellSize = cellSize;
            this.Rows = rows;
            this.Columns = columns;
        }
    }
}
