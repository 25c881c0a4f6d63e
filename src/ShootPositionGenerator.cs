/*
 * Generates six random positions around three anchors, in the order center, left, right, left,
 * right, center. Each point is offset sideways by up to ±maxSide and in depth by 0 to -maxDepth on
 * z, and keeps its anchor's height.
 */
using UnityEngine;

public partial class ShootPositionGenerator : MonoBehaviour
{
    public Transform center, left, right;
    public float maxSide, maxDepth;

    /// <summary>
    /// Each call gives the out parameter a new array, so an array the caller already holds is left
    /// as it was.
    /// </summary>
    public void GenerateRandomPositions(out Vector3[] array)
    {
        array = new Vector3[6];

        array[0] = center.position + new Vector3(Random.Range(-maxSide, maxSide), 0, Random.Range(-maxDepth, 0));
        array[1] = left.position + new Vector3(Random.Range(-maxSide, maxSide), 0, Random.Range(-maxDepth, 0));
        array[2] = right.position + new Vector3(Random.Range(-maxSide, maxSide), 0, Random.Range(-maxDepth, 0));
        array[3] = left.position + new Vector3(Random.Range(-maxSide, maxSide), 0, Random.Range(-maxDepth, 0));
        array[4] = right.position + new Vector3(Random.Range(-maxSide, maxSide), 0, Random.Range(-maxDepth, 0));
        array[5] = center.position + new Vector3(Random.Range(-maxSide, maxSide), 0, Random.Range(-maxDepth, 0));
    }
}
