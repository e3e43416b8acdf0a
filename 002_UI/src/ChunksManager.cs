/*
 * Builds a straight run of chunk prefabs along the z axis when the scene starts. Start seeds
 * Random, places a first chunk at z = -180, then GenerateTunnel appends chunks 130 units apart
 * until the covered length passes ChunksLoadingDistance. InstantiateChunk parents each copy under
 * this object, gives it a numbered name, spins every child of its second child at random and sets
 * that second child's visibility from TunnelAsteroidsManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChunksManager : MonoBehaviour
{
    [Header("Level Management")]

    [Tooltip("Forward distance where chunks are created")]
    public float ChunksLoadingDistance;

    private float destroyChunksDistance;

    /// <summary>
    /// Set by the first instance to wake; a later copy removes only this component, not its
    /// GameObject.
    /// </summary>
    public static ChunksManager instance = null;

    private static float prefabLength = 130f; 

    private List<GameObject> currentChunks = new List<GameObject>();

    private int chunkCount = 0;

    [Header("Game Objects")]

    public GameObject ChunkPrefab;

    public void Awake()
    {
		if (instance == null)
        {
			instance = this;
		}
        else
        {
			Destroy(this);
		}
	}

    private void Start()
    {
        Random.InitState((int)(Time.deltaTime * 1000));

        currentChunks.Add(InstantiateChunk(-180));
        destroyChunksDistance = ChunksLoadingDistance + 100;

        GenerateTunnel();
    }

    private void GenerateTunnel()
    {
        float length = 0;
        while (length <= ChunksLoadingDistance)
        {
            // Each new chunk sits prefabLength beyond the last one in the list, so the list must
            // already hold the chunk from Start. With ChunksLoadingDistance 300 the loop runs for
            // length 0, 130 and 260, adding chunks at z -50, 80 and 210.
            currentChunks.Insert(currentChunks.Count, InstantiateChunk(currentChunks[currentChunks.Count - 1].transform.position.z + prefabLength));
            length += prefabLength;
        }
    }

    private GameObject InstantiateChunk(float ZPosition)
    {
        GameObject chunk = Instantiate(ChunkPrefab, transform);
        chunk.name = "Chunk " + chunkCount++;
        chunk.transform.position = new Vector3(0, 0, ZPosition);

        // The prefab needs at least two children; GetChild(1) is the group whose children each get
        // a random orientation.
        foreach (Transform subChunk in chunk.transform.GetChild(1))
            subChunk.eulerAngles = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));

        // GetChild(1) is hidden when asteroids are enabled and shown otherwise.
        if (TunnelAsteroidsManager.instance.AsteroidsAreEnabled())
            chunk.transform.GetChild(1).gameObject.SetActive(false);                                        
        else
            chunk.transform.GetChild(1).gameObject.SetActive(true);

        return chunk;
    }
}
