using UnityEngine;

namespace Extensions {

    public static class ExtensionMethods {

        /// <summary>
        /// Maps value linearly from the range fromMin..fromMax onto toMin..toMax.
        /// </summary>
        public static float ScaleInRange(this float value, float fromMin, float fromMax, float toMin, float toMax) {
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }
    }
}

/// <summary>
/// In the global namespace, so scripts reach it without a using directive.
/// </summary>
public static class TransformExtensions {

    /// <summary>
    /// Destroys every child GameObject of the transform.
    /// </summary>
    public static void DestroyAllChildren(this Transform transform) {
        foreach (Transform child in transform) {
            Object.Destroy(child.gameObject);
        }
    }
}
