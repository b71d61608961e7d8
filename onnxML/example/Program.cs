using System;
using System.Globalization;

namespace onnxML.Example
{
    // Does the COM host's part: builds a double[,] from the arguments (one a row, values
    // comma-separated) and asks onnxClass through IMLPrediction for one probability a row.
    // Usage: dotnet run -- <model folder ending in a separator> 1,2,0.5 -0.4,0.1,1.7
    class Program
    {
        static void Main(string[] args)
        {
            string strModelFolder = args[0];
            int nRows = args.Length - 1;
            int nColumns = args[1].Split(',').Length;
            double[,] resVecX = new double[nRows, nColumns];
            for (int i = 0; i < nRows; i++)
            {
                string[] astrValues = args[i + 1].Split(',');
                for (int j = 0; j < nColumns; j++)
                {
                    resVecX[i, j] = double.Parse(astrValues[j], CultureInfo.InvariantCulture);
                }
            }

            IMLPrediction prediction = new onnxClass();
            float[] VecXprobabilities = null;
            prediction.GetPrediction(resVecX, strModelFolder, ref VecXprobabilities);
            foreach (float fProbability in VecXprobabilities)
            {
                Console.WriteLine(fProbability.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
