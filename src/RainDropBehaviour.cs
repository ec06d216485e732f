/*
 * Steers live particles by device tilt each frame: accelerometer x and y become a smoothed drift
 * on x and z, scaled per particle by its start size.
 */
using UnityEngine;

public class RainDropBehaviour: MonoBehaviour
{
    ParticleSystem ps;
    ParticleSystem.Particle[] particles;

    Vector3 currentVelocity = new Vector3(0.0f, 0.0f, 0.0f);

    void InitializeIfNeeded()
    {
        if (ps == null)
            ps = GetComponent<ParticleSystem>();

        // The buffer grows to maxParticles so GetParticles can copy every live particle.
        if (particles == null || particles.Length < ps.maxParticles)
            particles = new ParticleSystem.Particle[ps.maxParticles];
    }

    Vector3 MakeSticky(Vector3 value)
    {
        // Tilts of magnitude 0.5 or less count as zero, so the drift eases back to rest.
        if (value.magnitude > 0.5f)
            return value;

        return new Vector3(0.0f, 0.0f, 0.0f);
    }

    void LateUpdate()
    {
        InitializeIfNeeded();

        Vector3 curAcc = MakeSticky(new Vector3(Input.acceleration.x, 0.0f, -Input.acceleration.y));
        currentVelocity = Vector3.Lerp(currentVelocity, curAcc, Time.deltaTime * 4.0f);

        int numParticlesAlive = ps.GetParticles(particles);

        // Change only the particles that are alive
        for (int i = 0; i < numParticlesAlive; i++)
        {
            // Start size 0.15 stays still, 0.25 moves at the drift speed, and smaller sizes move
            // against it.
            particles[i].velocity = currentVelocity * (particles[i].startSize - 0.15f) * 10.0f;
        }

        // Apply the particle changes to the particle system
        ps.SetParticles(particles, numParticlesAlive);
    }
}
