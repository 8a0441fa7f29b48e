/*
 * Plays a flying currency-award effect from a screen point to the HUD's basic or premium currency
 * display. AnimateAward loads the matching prefab asynchronously, instantiates it and hands off to
 * AnimatePucks or AnimateShields, which both go through AnimateWithOffset. That method posts a
 * negative offset notification before the flight and the matching positive offset when the object
 * arrives, so the two posted offsets cancel out. The object then waits for its particles and
 * destroys itself.
 */
using UnityEngine;
using Rebar;
using Rebar.Ui;
using Rebar.Util;

public class AnimatedAward : MonoBehaviour
{
    private const float AnimationTime = 1.0f;


    /// <summary>
    /// Returns true as soon as a load is requested for a currency type, before the prefab exists in
    /// the scene; any other prize type returns false and nothing is spawned.
    /// </summary>
    public static bool AnimateAward(Prize.Type type, Hud hud, Vector2 startPoint, int quantity)
    {
        switch (type)
        {
            case Prize.Type.CurrencyBasic:
                PrefabLoader.Load<GameObject>("AnimatedAwardPucks", go =>
                {
                    go = Instantiate(go);
                    go.GetComponent<AnimatedAward>().AnimatePucks(hud, startPoint, quantity);
                    // Keeps the award alive across a scene load until the destroy step at the end
                    // of its own action chain removes it.
                    DontDestroyOnLoad(go);
                });
                return true;

            case Prize.Type.CurrencyPremium:
                PrefabLoader.Load<GameObject>("AnimatedAwardShields", go =>
                {
                    go = Instantiate(go);
                    go.GetComponent<AnimatedAward>().AnimateShields(hud, startPoint, quantity);
                    DontDestroyOnLoad(go);
                });
                return true;

            default:
                return false;
        }
    }


    private void AnimateWithOffset(
        Vector2 startPoint,
        GameObject target,
        string offsetNotification,
        string offsetAmountKey,
        int amountEarned)
    {
        // Shift the balance in the opposite direction so we can incrementally increase it
        // as it animates.
        NotificationCenter.DefaultCenter.PostNotification(
            offsetNotification,
            null,
            new System.Collections.Generic.Dictionary<string,object>
            {
                {offsetAmountKey, -amountEarned}
            }
        );

        // Must happen after the balance is shifted since the position of this may depend on it
        Vector2 endPoint = target.transform.position;

        // Move it after adding balance offset so that everything starts from the same point.
        this.AddAction(new MoveAction(transform, AnimationTime, startPoint, startPoint, endPoint)
            .ThenRun(() =>
            {
                ParticleSystem ps = GetComponent<ParticleSystem>();
                // Runs once the move has finished and emits a one-off burst of 10 particles at the
                // arrival point.
                ps.Emit(10);

                // Turn off emission and let existing particles die off.
                ParticleSystem.EmissionModule emissionModule = ps.emission;
                emissionModule.enabled = false;

                // Posts +amountEarned to cancel the earlier -amountEarned: an award of 50 posts
                // -50 at launch and +50 on arrival, a net offset of zero.
                NotificationCenter.DefaultCenter.PostNotification(
                    offsetNotification,
                    null,
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        {offsetAmountKey, amountEarned}
                    }
                );
            })
            .ThenWait(AnimationTime / 2)// particle life
            .ThenRun(() =>
            {
                // The whole award object is removed 1.5 seconds after launch, made up of 1.0 s of
                // flight plus 0.5 s of waiting.
                Destroy(gameObject);
            })
        );
    }

    public void AnimatePucks(Hud hud, Vector2 startPoint, int amountEarned)
    {
        // Pucks go to the basic-currency HUD element with the basic offset names; AnimateShields
        // takes the same path for premium currency.
        AnimateWithOffset(startPoint, hud.BasicCurrency, 
            "BasicCurrencyOffset", "BasicCurrencyOffsetBalance", amountEarned);
    }

    public void AnimateShields(Hud hud, Vector2 startPoint, int amountEarned)
    {
        AnimateWithOffset(startPoint, hud.PremiumCurrency,
            "PremiumCurrencyOffset", "PremiumCurrencyOffsetBalance", amountEarned);
    }
}
