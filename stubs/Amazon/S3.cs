// Stand-in for the S3 client of the AWS SDK for Unity: lists and reads the local folder <S3_ROOT>/<bucket>/<key>.
// Callbacks are invoked at once. No folder for the bucket (or S3_ROOT unset) answers with an Exception,
// as an unreachable server would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.Runtime;
using Amazon.S3.Model;

namespace Amazon.S3
{
    public interface IAmazonS3
    {
        void ListObjectsAsync(ListObjectsRequest request, Action<AmazonServiceResult<ListObjectsResponse>> callback);
        void GetObjectAsync(string bucketName, string key, Action<AmazonServiceResult<GetObjectResponse>> callback);
    }

    public class AmazonS3Client : IAmazonS3
    {
        public AmazonS3Client(AWSCredentials credentials, RegionEndpoint region) { }

        public void ListObjectsAsync(ListObjectsRequest request, Action<AmazonServiceResult<ListObjectsResponse>> callback)
        {
            // Keys are the paths of the files below the bucket folder, '/'-separated, in S3's ordinal order.
            Answer(request.BucketName, callback, (dir) => new ListObjectsResponse
            {
                S3Objects = Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                    .Select((f) => Path.GetRelativePath(dir, f).Replace(Path.DirectorySeparatorChar, '/'))
                    .OrderBy((k) => k, StringComparer.Ordinal)
                    .Select((k) => new S3Object { Key = k }).ToList()
            });
        }

        public void GetObjectAsync(string bucketName, string key, Action<AmazonServiceResult<GetObjectResponse>> callback)
        {
            Answer(bucketName, callback, (dir) => new GetObjectResponse
            {
                ResponseStream = new MemoryStream(File.ReadAllBytes(Path.Combine(dir, key)))
            });
        }

        static void Answer<T>(string bucketName, Action<AmazonServiceResult<T>> callback, Func<string, T> read)
        {
            var result = new AmazonServiceResult<T>();
            try
            {
                string dir = Path.Combine(Environment.GetEnvironmentVariable("S3_ROOT"), bucketName);
                if (!Directory.Exists(dir))
                    throw new IOException("Unable to reach the server for bucket " + bucketName);
                result.Response = read(dir);
            }
            catch (Exception e)
            {
                result.Exception = e;
            }
            callback(result);
        }
    }
}

namespace Amazon.S3.Model
{
    public class ListObjectsRequest
    {
        public string BucketName;
    }

    public class ListObjectsResponse
    {
        public List<S3Object> S3Objects;
    }

    public class S3Object
    {
        public string Key;
    }

    public class GetObjectResponse
    {
        public Stream ResponseStream;
    }
}
