/*
 * Exposes a COM-callable class that runs an ONNX model over a two-dimensional array of doubles and
 * returns, for each row, the probability the model gives to class label 1. The caller passes the
 * data boxed as an object, a directory prefix for the model file, and a float array by reference.
 * The method converts the data to floats, loads the model, feeds that tensor to the model, and
 * reads the "output_probability" result. When the data is null, the referenced array is left as
 * passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace onnxML
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("91E90AD3-30BE-4611-8BCE-40FDC8B313E6")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMLPrediction
    {
        /// <summary>
        /// The by-reference SafeArray of VT_R4 lets the method replace the caller's array and
        /// marshal the new one back as single-precision floats.
        /// </summary>
        void GetPrediction(
                object resVecX,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strInPath,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType = System.Runtime.InteropServices.VarEnum.VT_R4)] ref float[] VecXprobabilities
                );
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("62321166-C532-45AA-89F5-D0769624689C")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class onnxClass : IMLPrediction
    {
        [System.Runtime.InteropServices.ComVisible(true)]
        public void GetPrediction(
                object resVecX,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strInPath,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType = System.Runtime.InteropServices.VarEnum.VT_R4)] ref float[] VecXprobabilities
                )
        {
            // A null argument skips all work, including loading the model.
            if (resVecX != null)
            {
                ArrayList resVecXprobabilities = new ArrayList();
                // Throws InvalidCastException if the boxed value is not exactly a two-dimensional
                // double array.
                double[,] resVecXd = (double[,])resVecX;  // Must explicitly cast to double[,]
                // Keeps the shape, so for example 3 rows by 5 columns of doubles become a 3 by 5
                // float array, with precision narrowed.
                float[,] resVecXf = new float[resVecXd.GetLength(0), resVecXd.GetLength(1)];

                for (int i = 0; i < resVecXd.GetLength(0); i++)
                {
                    for (int j = 0; j < resVecXd.GetLength(1); j++)
                    {
                        resVecXf[i, j] = Convert.ToSingle(resVecXd[i, j]);
                    }
                }

                // The prefix is joined by plain concatenation, so it must already end with a path
                // separator.
                string modelPath = strInPath + "AssemblyAssistant.onnx";

                var inputTensor = resVecXf.ToTensor();

                var options = new SessionOptions();
                options.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_EXTENDED;
                using (var session = new InferenceSession(modelPath, options))
                {
                    var inputMeta = session.InputMetadata;
                    var container = new List<NamedOnnxValue>();
                    // Every declared input receives the same tensor.
                    foreach (var name in inputMeta.Keys)
                    {
                        container.Add(NamedOnnxValue.CreateFromTensor(name, inputTensor));
                    }

                    using (var results = session.Run(container)) // IDisposableReadOnlyCollection<DisposableNamedOnnxValue> results;
                    {
                        foreach (var r in results)
                        {
                            // Any other outputs, such as predicted labels, are ignored.
                            if(r.Name == "output_probability")
                            {
                                // This output is read as a sequence of maps, with one map per
                                // input row.
                                var outputProbability = r.AsEnumerable<NamedOnnxValue>(); // IEnumerable<NamedOnnxValue> outputProbability
                                if (outputProbability != null)
                                {
                                    foreach (NamedOnnxValue outputProbabilityRow in outputProbability)
                                    {
                                        var dictOutputProbability = outputProbabilityRow.AsDictionary<long, float>();
                                        foreach (var keyValuePair in dictOutputProbability)
                                        {
                                            // A row whose map lacks key 1 adds nothing, so the
                                            // result can be shorter than the row count.
                                            if (keyValuePair.Key == 1)
                                            {
                                                resVecXprobabilities.Add(keyValuePair.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                options.Dispose();
                // Unboxes the collected floats into a new array that replaces the caller's array;
                // it is empty if no "output_probability" output was found.
                VecXprobabilities = (float[])resVecXprobabilities.ToArray(typeof(float));
            }
        }
    }
}
