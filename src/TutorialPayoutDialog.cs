/*
 * A payout dialog with two payout text boxes and particle effects; PlayParticles starts every
 * listed particle system.
 */
using Rebar.Ui;
using UnityEngine;

public class TutorialPayoutDialog : DialogOld
{
    public ParticleSystem[] Particles;
    public TextBox PremiumPayout;
    public TextBox BasicPayout;

    public void PlayParticles()
    {
        foreach (var particle in Particles)
        {
            particle.Play();
        }
    }
}
