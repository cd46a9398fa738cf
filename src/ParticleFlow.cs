/*
 * Makes particles flow from start to end. Lifetime is set to the distance between the two points,
 * and each live particle is pulled toward the point on the line that matches its age fraction.
 */
using UnityEngine;

public class ParticleFlow : MonoBehaviour
{
    public Transform start;
    public Transform end;

    ParticleSystem ps;

    void Start () {
        ps = GetComponent<ParticleSystem>();
    }
	
	void Update ()
    {
        if(start == null) { return; }
        if(end == null) { return; }

        var main = ps.main;
        // With a factor of 1.0, particles cover one unit per second. For example, points 4 units
        // apart give 4 second lifetimes.
        main.startLifetime = Vector3.Distance(start.position, end.position) * 1.0f;

        transform.position = start.position;

        int aliveParticles = ps.particleCount;
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[aliveParticles];
        ps.GetParticles(particles);

        for(int i = 0; i < particles.Length; i++)
        {
            // f is 0 at birth and 1 at death. Halfway through its life, a particle aims for the
            // midpoint.
            float f = 1 - (particles[i].remainingLifetime / particles[i].startLifetime);
            Vector3 start = this.start.position;
            Vector3 end = this.end.position;

            Vector3 target = Vector3.Lerp(start, end, f);
            // A factor of deltaTime * 20 eases each particle toward its target instead of
            // teleporting it there.
            particles[i].position = Vector3.Lerp(particles[i].position, target, Time.deltaTime * 20);
        }
        ps.SetParticles(particles,aliveParticles);
    }
}
