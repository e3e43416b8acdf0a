using Solvira;
using UnityEngine;

/// <summary>
/// Launches balls from the launcher while the session runs and is not paused: SpawnRate balls per
/// second, each one a bomb with a BombPercent percent chance, aimed at a random point of a zone of
/// a random limb.
/// </summary>
public class SpawnManager : MonoBehaviour
{
    [SerializeField]
    private GameManager gameManager;
    [SerializeField]
    private GeneratorManager generatorManager;

    private float _timeToNextSpawn;

    private void Update()
    {
        if (PersistentSingleton<GameState>.Instance.IsPaused())
        {
            return;
        }

        float spawnRate = PersistentSingleton<Variables>.Instance.SpawnRate;
        if (spawnRate <= 0f)
        {
            return;
        }

        // The first ball leaves as the session starts, then one every 1 / SpawnRate seconds of
        // unpaused time.
        _timeToNextSpawn -= Time.deltaTime;
        while (_timeToNextSpawn <= 0f)
        {
            _timeToNextSpawn += 1f / spawnRate;
            Spawn();
        }
    }

    /// <summary>
    /// Spawns nothing while no zone exists.
    /// </summary>
    public void Spawn()
    {
        Variables variables = PersistentSingleton<Variables>.Instance;
        TargetPositionGenerator generator = generatorManager.GetRandomGenerator();
        if (generator == null)
        {
            return;
        }

        bool bomb = Random.Range(0f, 100f) < variables.BombPercent;
        Limb limb = bomb ? Limb.Bomb : generator.limb;
        GameObject prefab = limb.GetBallForSport(variables.Sport);

        Vector3 target = generator.GenerateTargetPosition();
        Transform launcher = gameManager.Launcher;

        Ball ball = Instantiate(prefab, launcher.position, Quaternion.identity).GetComponent<Ball>();
        ball.gameManager = gameManager;
        ball.Zone = generator.Zone;
        ball.Limb = limb;
        ball.TargetPosition = target;
        ball.SpeedKmPerH = variables.BallSpeed;
        ball.ZoneIsLeft = generator.Zone.CenterX < 0f;
    }
}
