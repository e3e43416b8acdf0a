/*
 * A ball variant that resizes itself for each sport and explodes on its first contact with any
 * limb-layer collider. On that contact it reports a hit, spawns particles that keep moving along
 * its flight direction, and destroys itself.
 */
using UnityEngine;

public class Bomb : Ball
{
    private bool _bombIsHit;
    public GameObject prefabHitParticle;
    public GameObject ballModel;

    public void SetSportScale(Sport sport) {
        // Sports not listed keep a scale of 1. The factor multiplies the current collider radius
        // and model scale, so repeated calls compound.
        float scale = 1f;
        switch(sport) {
            case Sport.Cricket:
                scale = 1f;
                break;
            case Sport.TableTennis:
                scale = 0.34f;
                break;
            case Sport.FootVolleyball:
                scale = 0.73f;
                break;
            case Sport.BeachVolley: 
                scale = 0.84f;
                break;
            case Sport.Volleyball:
                scale = 1.14f;
                break;
        }

        if(TryGetComponent(out SphereCollider collider)) {
            collider.radius *= scale;
        }

        if(ballModel != null)
        {
            ballModel.transform.localScale *= scale;
        }
    }

    protected override void OnCollison(RaycastHit hit, Vector3 pos, float speed) {
        // Set before BallResult so the bomb is reported as hit, and so that Curve's loop ends.
        _isHit = true;
        BallResult();

        transform.position = pos;

        GameObject particle = Instantiate(prefabHitParticle);
        ParticleSystem particleSystem = particle.GetComponent<ParticleSystem>();
        particle.transform.position = transform.position;

        // Points from the previous position toward pos, scaled by speedMperS, so the particles
        // keep the bomb's motion.
        Vector3 direction = (_previousBallPosition - pos).normalized * -speedMperS;

        if(particleSystem != null)
        {   
            var velocityOverLifetime = particleSystem.velocityOverLifetime;
            velocityOverLifetime.enabled = true;
            velocityOverLifetime.x = direction.x;
            velocityOverLifetime.y = direction.y;
            velocityOverLifetime.z = direction.z;

        }

        Destroy(gameObject);
    }

    protected override bool CalculateTunneling(out RaycastHit hit, Vector3 pos)
    {
        if(!base.CalculateTunneling(out hit, pos))
        {
            return false;
        }
        
        // Only the first successful sweep counts, so OnCollison runs at most once per bomb.
        if(_bombIsHit)
        {
            return false;
        }

        return _bombIsHit = true;
    }
}
