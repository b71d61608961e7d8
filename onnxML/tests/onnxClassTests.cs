/*
 * Checks onnxClass through IMLPrediction with the model built beside the tests. The probabilities
 * must match a logistic regression worked out from the same weights and intercept, a null input
 * must leave the caller's array untouched, and an input that is not a double matrix must throw
 * InvalidCastException.
 */
using System;
using Xunit;

namespace onnxML.Tests
{
    public class onnxClassTests
    {
        // The weights that ../model/make_model.js writes into AssemblyAssistant.onnx.
        static readonly double[] m_adWeights = { 0.8, -0.5, 1.2 };
        const double m_dIntercept = -0.3;
        /// <summary>
        /// BaseDirectory ends in a separator, as the folder argument needs.
        /// </summary>
        static readonly string m_strModelFolder = AppContext.BaseDirectory;

        [Fact]
        public void GetPrediction_GivesClassOneProbabilityForEachRowInOrder()
        {
            double[,] resVecX = { { 1, 2, 0.5 }, { -0.4, 0.1, 1.7 }, { 3, -1, -2 } };
            float[] VecXprobabilities = null;

            IMLPrediction prediction = new onnxClass();
            prediction.GetPrediction(resVecX, m_strModelFolder, ref VecXprobabilities);

            Assert.Equal(3, VecXprobabilities.Length);
            for (int i = 0; i < 3; i++)
            {
                // First row: z = -0.3 + 0.8·1 - 0.5·2 + 1.2·0.5 = 0.1, so p = 1/(1+e^-0.1) ≈
                // 0.525.
                double dZ = m_dIntercept;
                for (int j = 0; j < 3; j++)
                    dZ += m_adWeights[j] * resVecX[i, j];
                // Compared to 5 decimal places, which allows for the float result.
                Assert.Equal(1 / (1 + Math.Exp(-dZ)), VecXprobabilities[i], 5);
            }
        }

        [Fact]
        public void GetPrediction_NullInputLeavesCallersArray()
        {
            float[] VecXprobabilities = { 0.25f };
            float[] VecXoriginal = VecXprobabilities;

            IMLPrediction prediction = new onnxClass();
            prediction.GetPrediction(null, m_strModelFolder, ref VecXprobabilities);

            // The same reference means that no new array was assigned.
            Assert.Same(VecXoriginal, VecXprobabilities);
        }

        [Fact]
        public void GetPrediction_InputThatIsNotDoubleMatrixThrows()
        {
            float[] VecXprobabilities = null;
            IMLPrediction prediction = new onnxClass();

            Assert.Throws<InvalidCastException>(() => prediction.GetPrediction(new float[,] { { 1, 2, 3 } }, m_strModelFolder, ref VecXprobabilities));
        }
    }
}
