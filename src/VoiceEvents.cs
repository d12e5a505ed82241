/*
 * Watches the body every frame and plays cues on changes of state: a greeting once half a second
 * after spawn when not in a vehicle, a death line on the change from alive to dead, hurt and
 * low-health lines from the health fraction, and jump and land sounds.
 */
using RoR2;
using UnityEngine;

namespace CopyXSurvivor
{
    // One low-health cue instead of nag-spam, plus spawn, hurt, death, jump and land calls.
    public class VoiceEvents : MonoBehaviour
    {
        private CharacterBody body;
        private bool wasLow, wasGrounded = true;
        private bool wasAlive = true;
        /// <summary>
        /// -1 marks no previous reading, so the first frame cannot count as a hit.
        /// </summary>
        private float lastHealth = -1;
        private bool greeted;
        private float spawnTime;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            spawnTime = Time.time;
        }

        private void Update()
        {
            if (!body || !body.healthComponent) return;
            var hc = body.healthComponent;
            if (!greeted && body.currentVehicle == null
                && Time.time - spawnTime > 0.5f)
            {
                greeted = true;
                DiveSound.Play("spawn_teleport", gameObject);
                DiveSound.Play("spawn_voice", gameObject);
            }
            if (!hc.alive)
            {
                if (wasAlive) DiveSound.Play("death_voice", gameObject);
                wasAlive = false;
                return;
            }
            wasAlive = true;
            float frac = hc.combinedHealthFraction;
            // Example: 0.8 to 0.6 in one frame is a 0.2 drop and plays the hurt line.
            if (lastHealth >= 0 && lastHealth - frac > 0.15f) DiveSound.Play("hurt_voice", gameObject);
            bool low = frac < 0.3f;
            if (low && !wasLow) DiveSound.Play("pinch_voice", gameObject);
            wasLow = low;
            lastHealth = frac;

            // Jump and land calls, from the CharacterMotor's own grounded state.
            var motor = body.characterMotor;
            if (motor)
            {
                bool grounded = motor.isGrounded;
                // The upward speed check keeps walking off a ledge from playing the jump sound.
                if (wasGrounded && !grounded && motor.velocity.y > 3f) DiveSound.Play("jump_sound", gameObject);
                if (!wasGrounded && grounded) DiveSound.Play("land_sound", gameObject);
                wasGrounded = grounded;
            }
        }
    }
}
