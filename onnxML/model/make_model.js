// Writes AssemblyAssistant.onnx: a binary linear classifier over three features whose
// output_probability is a sequence of maps int64 -> float, one a row.
// Run: npm install --no-save onnx-proto@8.0.1 && node make_model.js
const { onnx } = require('onnx-proto');
const fs = require('fs');

const W = [0.8, -0.5, 1.2], B = -0.3;
const attr = (name, type, value) => Object.assign({ name, type }, value);
const A = onnx.AttributeProto.AttributeType;
const model = onnx.ModelProto.create({
  irVersion: 8,
  opsetImport: [{ domain: '', version: 17 }, { domain: 'ai.onnx.ml', version: 3 }],
  graph: {
    name: 'AssemblyAssistant',
    node: [
      { opType: 'LinearClassifier', domain: 'ai.onnx.ml', input: ['float_input'], output: ['output_label', 'probabilities'],
        attribute: [attr('classlabels_ints', A.INTS, { ints: [0, 1] }),
          attr('coefficients', A.FLOATS, { floats: W.map(w => -w).concat(W) }),
          attr('intercepts', A.FLOATS, { floats: [-B, B] }),
          attr('post_transform', A.STRING, { s: Buffer.from('LOGISTIC') })] },
      { opType: 'ZipMap', domain: 'ai.onnx.ml', input: ['probabilities'], output: ['output_probability'],
        attribute: [attr('classlabels_int64s', A.INTS, { ints: [0, 1] })] }],
    input: [{ name: 'float_input', type: { tensorType: { elemType: 1, shape: { dim: [{ dimParam: 'N' }, { dimValue: W.length }] } } } }],
    output: [{ name: 'output_probability', type: { sequenceType: { elemType: { mapType: { keyType: 7, valueType: { tensorType: { elemType: 1 } } } } } } }]
  }
});
fs.writeFileSync('AssemblyAssistant.onnx', onnx.ModelProto.encode(model).finish());
