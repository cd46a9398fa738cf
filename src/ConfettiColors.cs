/*
 * Each frame, reads all live particles into a buffer, gives any whose start color is fully clear a
 * random theme color, and writes them back; Start must cache the system first.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ConfettiColors : MonoBehaviour
{
    private ParticleSystem particleSys;
    private ParticleSystem.MainModule psMain;

    void Start()
    {
        particleSys = GetComponent<ParticleSystem>();
        psMain = particleSys.main;
    }

    void Update()
    {
        // Sized to maxParticles so GetParticles can fill in every live particle; only the first
        // amount entries are valid.
        ParticleSystem.Particle[] p = new ParticleSystem.Particle[psMain.maxParticles];
        int amount = particleSys.GetParticles(p);

        for (int i = 0; i < amount; i++)
            if ((Color)p[i].startColor == Color.clear)
                p[i].startColor = SaveManager.ThemeColors[Random.Range(0, SaveManager.ThemeColors.Length)];

        particleSys.SetParticles(p, amount);
    }
}
