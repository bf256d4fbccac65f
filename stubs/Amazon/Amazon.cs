// Stand-in for the AWS SDK for Unity (core, Runtime, CognitoIdentity): the members CommManager calls.
// Nothing here reaches a network; the S3 client (S3.cs) reads a local folder.
using UnityEngine;

namespace Amazon
{
    public class RegionEndpoint
    {
        public static RegionEndpoint GetBySystemName(string systemName) { return new RegionEndpoint(); }
    }

    public static class UnityInitializer
    {
        public static void AttachToGameObject(GameObject gameObject) { }
    }

    public static class AWSConfigs
    {
        public enum HttpClientOption { UnityWebRequest }

        public static HttpClientOption HttpClient;
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials { }

    // What a callback of the client gets: the response, or the exception when the call failed.
    public class AmazonServiceResult<TResponse>
    {
        public TResponse Response;
        public System.Exception Exception;
    }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : Amazon.Runtime.AWSCredentials
    {
        public string IdentityPoolId;
        public RegionEndpoint Region;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            IdentityPoolId = identityPoolId;
            Region = region;
        }
    }
}
