/*
 * Converts a feature vector into a probability between 0 and 1 using weights deserialized from
 * JSON. When a network is loaded, Probability normalizes the inputs by the stored mean and
 * standard deviation, passes them through ReLU hidden layers and a linear output layer, then
 * applies a sigmoid to the first output. Otherwise it applies the same sigmoid to a weighted sum
 * of the features. Threshold, AssistThreshold and Features are only carried by this class and are
 * not used in scoring here.
 */
using System.Text.Json.Serialization;

namespace Harf.Core;

/// <summary>
/// Scores a proposed conversion from the features in ConversionFeatures: with
/// a small feed-forward network when one is loaded, otherwise with a logistic
/// regression over the feature weights.
/// </summary>
public sealed class ConversionClassifier
{
    public sealed class NetworkData
    {
        [JsonPropertyName("mean")]
        public double[] Mean { get; set; } = [];
        [JsonPropertyName("std")]
        public double[] Std { get; set; } = [];
        [JsonPropertyName("layers")]
        public LayerData[] Layers { get; set; } = [];
    }

    public sealed class LayerData
    {
        [JsonPropertyName("weights")]
        public double[][] Weights { get; set; } = [];
        [JsonPropertyName("bias")]
        public double[] Bias { get; set; } = [];
    }

    [JsonPropertyName("network")]
    public NetworkData? Network { get; set; }
    [JsonPropertyName("features")]
    public string[] Features { get; set; } = [];
    [JsonPropertyName("weights")]
    public double[] Weights { get; set; } = [];
    [JsonPropertyName("threshold")]
    public double Threshold { get; set; }
    [JsonPropertyName("assistThreshold")]
    public double? AssistThreshold { get; set; }

    public static ConversionClassifier Load(string json) =>
        System.Text.Json.JsonSerializer.Deserialize<ConversionClassifier>(json)
        ?? throw new InvalidOperationException("bad classifier.json");

    private static double Forward(NetworkData network, double[] x)
    {
        // The normalized input is as long as the shortest of x, Mean and Std, so features beyond
        // the stored statistics are dropped instead of indexing out of range.
        var values = new double[Math.Min(x.Length, Math.Min(network.Mean.Length, network.Std.Length))];
        for (var index = 0; index < values.Length; index++)
            values[index] = (x[index] - network.Mean[index]) / network.Std[index];
        for (var layerIndex = 0; layerIndex < network.Layers.Length; layerIndex++)
        {
            var layer = network.Layers[layerIndex];
            var isOutput = layerIndex == network.Layers.Length - 1;
            // The layer's output width is the smaller of its weight-row count and bias count; in
            // each row, columns beyond the row's length or the input width are skipped.
            var width = Math.Min(layer.Weights.Length, layer.Bias.Length);
            var next = new double[width];
            for (var row = 0; row < width; row++)
            {
                var rowWeights = layer.Weights[row];
                var z = layer.Bias[row];
                for (var column = 0; column < Math.Min(rowWeights.Length, values.Length); column++)
                    z += rowWeights[column] * values[column];
                // Hidden layers clamp negatives to zero, so a z of -0.5 becomes 0. The last layer
                // stays linear so that its first value can serve as a logit.
                next[row] = isOutput ? z : Math.Max(0, z);
            }
            values = next;
        }
        // With no layers, the first normalized input becomes the logit. An empty vector gives a
        // logit of 0 and a probability of 0.5.
        var logit = values.Length > 0 ? values[0] : 0;
        return 1 / (1 + Math.Exp(-logit));
    }

    public double Probability(double[] x)
    {
        if (Network is not null) return Forward(Network, x);
        var z = 0.0;
        // Only pairs up to the shorter of x and Weights are summed; a z of 0 gives 0.5 and a z of
        // 2 gives about 0.88.
        for (var i = 0; i < Math.Min(x.Length, Weights.Length); i++) z += Weights[i] * x[i];
        return 1 / (1 + Math.Exp(-z));
    }
}
