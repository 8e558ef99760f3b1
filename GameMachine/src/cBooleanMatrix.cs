/*
 * Builds a grid of boolean cells in which each cell also links to its four neighbours, so callers
 * can walk the grid through element references as well as by index. The constructor first fills
 * every cell with the same starting state and then wires the links in a second pass. Edge cells
 * keep null links on their outer sides. Access is by (x, y), where x is the column and y is the
 * row.
 */
namespace GameMachine
{
    public class cBooleanMatrix
    {
        private cBooleanMatrixElement[,] matrix;
        private int _height;
        private int _width;
        public int height { get { return _height; } }
        public int width { get { return _width; } }

        public cBooleanMatrix(int width, int height, bool initState)
        {
            // Stored as [row, column], so every accessor swaps its (x, y) arguments to [y, x].
            matrix = new cBooleanMatrixElement[height, width];
            _height = height;
            _width = width;
            for (int i = 0; i < height; i++)
                for (int j = 0; j < width; j++)
                {
                    matrix[i, j] = new cBooleanMatrixElement();
                    matrix[i, j].state = initState;
                }
            // Linking needs a second pass because a cell's neighbours must all exist before they
            // can be referenced.
            for (int i = 0; i < height; i++)
                for (int j = 0; j < width; j++)
                {
                    if (i != 0)
                        matrix[i, j].up = matrix[i - 1, j];
                    if (i < height - 1)
                        matrix[i, j].down = matrix[i + 1, j];
                    if (j != 0)
                        matrix[i, j].left = matrix[i, j - 1];
                    if (j < width - 1)
                        matrix[i, j].right = matrix[i, j + 1];
                }
        }

        public bool getState(int x, int y)
        {
            return matrix[y, x].state;
        }

        public void setState(int x, int y, bool state)
        {
            matrix[y, x].state = state;
        }

        /// <summary>
        /// Returns the linked cell itself, so changes to its state show up through getState.
        /// </summary>
        public cBooleanMatrixElement getElement(int x, int y)
        {
            return matrix[y, x];
        }
    }

    public class cBooleanMatrixElement
    {
        public bool state;
        public cBooleanMatrixElement up;
        public cBooleanMatrixElement down;
        public cBooleanMatrixElement left;
        public cBooleanMatrixElement right;
    }
}
