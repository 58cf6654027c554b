// Stand-in for the LP solver's sensitivity engine (BelneLia.PIMS.AO.XslSensWrapper), which can't be
// had here. It does the one job the viewer asks of it: the exchange (pivot) step on a tableau.
using System;

namespace BelneLia.PIMS.AO.XslSensWrapper
{
    public static class XlsSensFunctions
    {
        private static Action<int, string> messageCallback;

        /// <summary>
        /// Sets the receiver of the engine's messages (severity, text); null unsets it.
        /// </summary>
        public static void SetMessageCallback(Action<int, string> callback)
        {
            messageCallback = callback;
        }

        /// <summary>
        /// Exchanges the row variable with the column variable in place. Changes nothing and returns
        /// false when the pivot cell is below tolerance in magnitude.
        /// </summary>
        public static bool Pivot(double[,] tableau, int row, int column, double tolerance)
        {
            double pivot = tableau[row, column];
            if (Math.Abs(pivot) < tolerance)
            {
                if (messageCallback != null)
                {
                    messageCallback(1, String.Format("Pivot refused: |{0}| at row {1}, column {2} is below the tolerance {3}", pivot, row, column, tolerance));
                }
                return false;
            }

            int rows = tableau.GetLength(0);
            int columns = tableau.GetLength(1);
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    if (i != row && j != column)
                    {
                        tableau[i, j] -= tableau[i, column] * tableau[row, j] / pivot;
                    }
                }
            }
            for (int j = 0; j < columns; j++)
            {
                tableau[row, j] /= pivot;
            }
            for (int i = 0; i < rows; i++)
            {
                tableau[i, column] = -tableau[i, column] / pivot;
            }
            tableau[row, column] = 1 / pivot;
            return true;
        }
    }
}
