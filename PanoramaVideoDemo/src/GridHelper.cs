using UnityEngine;

namespace PanoramaVideoDemo {
    /// <summary>
    /// Utility class to help layout gameobjects in a grid, items will be laid out like this:
    /// item0 - item1
    /// item2 - item3
    /// </summary>
    public class GridHelper
    {
        public int minItemRequirement { get; private set; }
        public float itemXDistance { get; private set; } // distance between 2 items
        public float itemYDistance { get; private set; }

        /// <summary>
        /// Max row. 0 or less for unlimited. 
        /// </summary>
        public int maxRows { get; private set; } // max row
        /// <summary>
        /// Max column. 0 or less for unlimited.
        /// </summary>
        public int maxColumns { get; private set; }
        public int itemCount { get; private set; }

        private int rowCount;
        private int columnCount;

        private Vector2 centerIndexRef;

        /// <summary>
        /// Max rows and columns start at 0 (unlimited); SetMaxRowColumn recalculates the layout
        /// when they are set later.
        /// </summary>
        public GridHelper(int _itemCount, float _xDistance, float _yDistance)
        {
            itemXDistance = _xDistance;
            itemYDistance = _yDistance;

            SetItemCount(_itemCount);
        }

        public void SetItemCount(int _itemCount) {
            itemCount = _itemCount;

            // check max row column if set
            if (MaxRowColumnExist() && itemCount > maxRows * maxColumns) {
                itemCount = maxRows * maxColumns;
                Debug.LogError("GridHelper: itemCount is larger than max rows and max columns.");
            }

            CalculateBasic(); // refresh the parameters
        }

        public void SetMaxRowColumn(int _maxRow, int _maxColumn) {
            maxRows = _maxRow;
            maxColumns = _maxColumn;

            CalculateBasic(); // refresh the parameters
        }

        private bool MaxRowColumnExist() {
            return maxRows > 0 && maxColumns > 0;
        }

        private void CalculateBasic()
        {
            // Rows approximate a square grid; e.g. 5 items give 2 rows and 3 columns, 10 give 3
            // rows and 4 columns. With 0 items rowCount is 0 and the division below gives an
            // invalid column count.
            rowCount = Mathf.RoundToInt(Mathf.Sqrt(itemCount));
            columnCount = Mathf.CeilToInt((float)itemCount / rowCount);

            // Both the row and the column limits are enforced here.
            if (maxRows > 0 && rowCount > maxRows) {
                rowCount = maxRows;
                columnCount = Mathf.CeilToInt((float)itemCount / rowCount);
            }
            if (maxColumns > 0 && columnCount > maxColumns) {
                columnCount = maxColumns;
                rowCount = Mathf.CeilToInt((float)itemCount / columnCount);
            }

            // Center index of the grid, so positions are symmetric around the origin; e.g. 3x2
            // gives center (1, 0.5).
            centerIndexRef = new Vector2((columnCount - 1f) / 2f, (rowCount - 1f) / 2f);
        }

        public Vector2 GetPosition(int itemIndex)
        {
            int rowIndex = itemIndex / columnCount;
            // Row 0 lands on top with positive y; e.g. in a 3x2 grid with distance 1, item 0 is at
            // (-1, 0.5) and item 4 at (0, -0.5).
            float xPosition = ((itemIndex % columnCount) - centerIndexRef.x) * itemXDistance;
            float yPosition = (centerIndexRef.y - rowIndex) * itemYDistance;

            return new Vector2(xPosition, yPosition);
        }
    }
}
