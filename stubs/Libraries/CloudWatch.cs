// Stand-in for the AWS SDK's CloudWatch client (Amazon, Amazon.CloudWatch, Amazon.CloudWatch.Model): the metrics it is
// given are kept, in the order given, in cloudwatch/metrics.jsonl of the device's data folder (one JSON line a datum).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudWatch.Model;

namespace Amazon
{
    public sealed class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

        private RegionEndpoint(string systemName)
        {
            SystemName = systemName;
        }

        public string SystemName { get; }
    }
}

namespace Amazon.CloudWatch
{
    public class AmazonCloudWatchClient : IDisposable
    {
        private static readonly object sync = new object();

        public AmazonCloudWatchClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            // The keys are ignored here. The real client signs each request with them.
            Region = region;
        }

        public RegionEndpoint Region { get; }

        public Task<PutMetricDataResponse> PutMetricDataAsync(PutMetricDataRequest request, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(request?.Namespace) || request.MetricData == null || request.MetricData.Count == 0)
            {
                return Task.FromException<PutMetricDataResponse>(new ArgumentException("A namespace and at least one datum are needed."));
            }
            var folder = Directory.CreateDirectory(Path.Combine(Android.App.AndroidHost.Current.DataDir, "cloudwatch")).FullName;
            lock (sync)
            {
                foreach (var datum in request.MetricData)
                {
                    File.AppendAllText(Path.Combine(folder, "metrics.jsonl"), JsonSerializer.Serialize(new
                    {
                        region = Region?.SystemName,
                        request.Namespace,
                        datum.MetricName,
                        datum.Unit,
                        datum.Value,
                        Timestamp = datum.Timestamp == default ? DateTime.UtcNow : datum.Timestamp,
                    }) + "\n");
                }
            }
            return Task.FromResult(new PutMetricDataResponse());
        }

        public void Dispose()
        {
        }
    }
}

namespace Amazon.CloudWatch.Model
{
    public class PutMetricDataRequest
    {
        public string Namespace { get; set; }

        public List<MetricDatum> MetricData { get; set; } = new List<MetricDatum>();
    }

    public class MetricDatum
    {
        public string MetricName { get; set; }

        public string Unit { get; set; }

        public double Value { get; set; }

        public DateTime Timestamp { get; set; }
    }

    public class PutMetricDataResponse
    {
    }
}
