/*
 * Plays the animator state named by PlayOnStart and sets its "Has Shield" flag on start;
 * PlayParticles starts the particle system only if one is assigned.
 */
using UnityEngine;




using Rebar;




public class ShieldTargetEffects : MonoBehaviour 

{

  public ParticleSystem ParticleSystem;

  public string PlayOnStart;

  public bool SetHasSheildOnStart;

  private void Start()

  {

    var animator = GetComponent<Animator>();

    animator.Play(PlayOnStart);

    animator.SetBool("Has Shield", SetHasSheildOnStart);

  }



  public void PlayParticles()

  {

    if (ParticleSystem)

    {

      ParticleSystem.Play();

    }

  }

}
