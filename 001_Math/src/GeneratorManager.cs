/*
 * Keeps one CircleZoneGenerator per Limb value, at that value's index, each holding its limb's
 * zones. It hands out a random one for spawning. The lists are rebuilt from Variables on
 * initialization and on every zone update.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Solvira;
using Solvira.Tools;

public class GeneratorManager : MonoBehaviour
{
    List<CircleZoneGenerator> targetPositionGenerators;
    bool init;

    // Start is called before the first frame update
    void Start()
    {
        init = false;
        PersistentSingleton<Variables>.Instance.OnInitialization.AddListener(SetParams);
        PersistentSingleton<Variables>.Instance.OnZonesUpdate.AddListener(delegate (List<CircleZone> zones) { UpdateGenerators(zones); });

        targetPositionGenerators = new List<CircleZoneGenerator>();
        for (int i = 0; i < System.Enum.GetNames(typeof(Limb)).Length; i++) {
            targetPositionGenerators.Add(new CircleZoneGenerator());
            targetPositionGenerators[i].limb = (Limb)i;
            targetPositionGenerators[i].CircleZones = new List<CircleZone>();
        }
    }

    private void UpdateGenerators(List<CircleZone> zones)
    {
        for (int i = 0; i < System.Enum.GetNames(typeof(Limb)).Length; i++) {
            // Each list is cleared and refilled, so a zone moved to another limb leaves its old
            // list.
            targetPositionGenerators[i].CircleZones.Clear();
            foreach (CircleZone zone in zones) {
                if (zone.Limb == i)
                    targetPositionGenerators[i].CircleZones.Add(zone);
            }
        }
    }

    public TargetPositionGenerator GetRandomGenerator()
    {
        // Returns null before the first SetParams or when no zone exists.
        if(init)
        {
            // Each limb with zones is equally likely, whatever its zone count: zones on limbs 0,
            // 0, 0 and 3 give each limb half the picks.
            List<int> existingLimbs = PersistentSingleton<Variables>.Instance.CircleZones.Select(circleZone => circleZone.Limb).Distinct().ToList();

            if (existingLimbs.Count > 0)
            {
                // randomly select a limb
                int randLimb = existingLimbs[Random.Range(0, existingLimbs.Count)];

                return targetPositionGenerators[randLimb];
            }
        }

        return null;
    }

    private void SetParams()
    {
        init = true;
        UpdateGenerators(PersistentSingleton<Variables>.Instance.CircleZones);
    }
}
