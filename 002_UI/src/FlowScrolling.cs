using UnityEngine;
using System;

/// <summary>
/// Keeps a strip of random chunks under Spawner, adding ahead and removing the oldest past the
/// destruction distance.
/// </summary>
public class FlowScrolling : MonoBehaviour {
    // Get the instance
    public static FlowScrolling instance = null;

    public Transform Spawner;

    [Header("Level Management")]

    [Tooltip("Forward distance where chunks are created")]
    public float ChunksLoadingDistance;
    [Tooltip("Backward distance where chunk are destroyed")]
    public float ChunksDestructionDistance;

    /// <summary>
    /// Chunk spacing; InitChunks and Update both step by this value, so prefabs are assumed to be
    /// this long.
    /// </summary>
    private static readonly float PrefabLength = 10f;

    private GameObject LastChunkCreated;
    private int chunkCount = 0;

    public GameObject[] ChunkPrefabs;

    public void Awake() {
        if (instance == null) {
            instance = this;
        } else {
            Destroy(this);
        }
    }


    // Start is called before the first frame update
    void Start() {
        // Seeding from the current millisecond gives a different chunk order each run.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        InitChunks();
    }

    // Update is called once per frame
    void Update() {
        // Runs until the newest chunk reaches the loading distance, so a long frame can add
        // several chunks; it throws if ChunkPrefabs is empty because InstantiateChunk then gets
        // null.
        while (Mathf.Abs(LastChunkCreated.transform.position.z) < Mathf.Abs((ChunksLoadingDistance - PrefabLength))) {
            //Generate another chunk
            LastChunkCreated = InstantiateChunk(LastChunkCreated.transform.localPosition.z - PrefabLength);
        }

        //Loop to destroy chunk when they're too far away
        if (Spawner.childCount > 0 && Mathf.Abs(Spawner.GetChild(0).position.z) > Mathf.Abs(ChunksDestructionDistance)) {
            // Only the first child is removed per frame, so a backlog is cleared over several
            // frames.
            Destroy(Spawner.GetChild(0).gameObject);
        }
    }

    private void LateUpdate() {
        if (Flow.isScrolling) {
            foreach (Transform c in Spawner) {
                // Moves each chunk in the spawner's space, so the mirrored spawner scale sets the
                // direction.
                c.localPosition += new Vector3(0, 0, Flow.scrollingSpeed * Time.deltaTime);
            }
        }
    }

    //Create a chunk at a position in z, change it's parent to chunks and name it
    private GameObject InstantiateChunk(float ZPosition) {
        GameObject instantiatedChunk = Instantiate(GetRandomChunk(), Spawner);
        instantiatedChunk.name = "Chunk " + (chunkCount++);
        instantiatedChunk.transform.localPosition = new Vector3(0, 0, ZPosition);

        return instantiatedChunk;
    }

    /// <summary>
    /// Creates chunks at 10 and then 0; the one at 0 becomes the reference for further spawning.
    /// </summary>
    public void InitChunks() {
        //Init first chunks
        LastChunkCreated = InstantiateChunk(PrefabLength);
        LastChunkCreated = InstantiateChunk(0);
    }

    /// <summary>
    /// Destroy is deferred to end of frame, so children are still counted during this frame.
    /// </summary>
    public void ClearChunks() {
        Flow.isScrolling = false;
        foreach (Transform child in Spawner) {
            Destroy(child.gameObject);
        }
    }

    public GameObject GetRandomChunk() {
        if (ChunkPrefabs.Length > 0) {
            return ChunkPrefabs[UnityEngine.Random.Range(0, ChunkPrefabs.Length)];
        }

        return null;
    }
}
