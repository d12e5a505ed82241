// Stand-in for Risk of Rain 2's character motor (RoR2.CharacterMotor) and the kinematic motor under
// it (KinematicCharacterController.KinematicCharacterMotor): a plain motor. Each fixed step the
// velocity is steered toward the move direction, gravity pulls while airborne, root motion is
// added, and the capsule is moved, stopped by the world's colliders and stood on the ground.
using System;
using KinematicCharacterController;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        internal float ungroundedUntil = -1f;

        // Keeps the body off the ground for the given time, so a jump or a lift is not undone by
        // the ground check.
        public void ForceUnground(float time = 0.1f) => ungroundedUntil = Time.fixedTime + time;
    }
}

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public const float Gravity = -30f;
        // The share of the ground acceleration the body has in the air.
        public float airControl = 0.25f;
        const float Skin = 0.02f;

        public Vector3 velocity;
        public Vector3 moveDirection;
        public Vector3 rootMotion;
        public bool useGravity = true;
        public bool isGrounded;
        public int jumpCount;
        public CapsuleCollider capsuleCollider;

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
        CharacterBody body => GetComponent<CharacterBody>();

        static int WorldMask => LayerIndex.world.mask;

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var b = body;
            float speed = b ? b.moveSpeed : 7f;
            float accel = (b ? b.acceleration : 80f) * (isGrounded ? 1f : airControl);
            var horizontal = new Vector3(velocity.x, 0f, velocity.z);
            var target = new Vector3(moveDirection.x, 0f, moveDirection.z) * speed;
            horizontal = Vector3.MoveTowards(horizontal, target, accel * dt);
            velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
            if (useGravity && !isGrounded) velocity.y += Gravity * dt;

            Vector3 move = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            MoveHorizontally(new Vector3(move.x, 0f, move.z));
            MoveVertically(move.y);
        }

        float Radius => capsuleCollider ? capsuleCollider.radius : 0.5f;
        float HalfHeight => capsuleCollider ? capsuleCollider.height * 0.5f : 0.9f;

        // Walls stop the move; the velocity into them is taken away.
        void MoveHorizontally(Vector3 move)
        {
            float distance = move.magnitude;
            if (distance < 1e-6f) return;
            Vector3 dir = move / distance;
            if (Physics.SphereCast(transform.position, Radius, dir, out RaycastHit hit, distance + Skin, WorldMask, QueryTriggerInteraction.Ignore))
            {
                distance = Math.Max(0f, hit.distance - Skin);
                float into = Vector3.Dot(velocity, hit.normal);
                if (into < 0f) velocity -= hit.normal * into;
            }
            transform.position += dir * distance;
        }

        // The ground stops a fall and holds the body; a ceiling stops a rise.
        void MoveVertically(float dy)
        {
            bool forcedAir = Motor && Time.fixedTime < Motor.ungroundedUntil;
            bool wasGrounded = isGrounded;
            if (dy > 0f)
            {
                if (Physics.Raycast(transform.position, Vector3.up, out RaycastHit ceiling, HalfHeight + dy, WorldMask, QueryTriggerInteraction.Ignore))
                {
                    dy = Math.Max(0f, ceiling.distance - HalfHeight - Skin);
                    velocity.y = 0f;
                }
                transform.position += Vector3.up * dy;
                isGrounded = false;
                return;
            }
            // Standing bodies look a little further down, so they stay on the ground.
            float reach = HalfHeight - dy + (wasGrounded ? 0.1f : Skin);
            if (!forcedAir && Physics.Raycast(transform.position, Vector3.down, out RaycastHit ground, reach, WorldMask, QueryTriggerInteraction.Ignore))
            {
                transform.position = new Vector3(transform.position.x, ground.point.y + HalfHeight, transform.position.z);
                velocity.y = Math.Max(0f, velocity.y);
                isGrounded = true;
                if (!wasGrounded) jumpCount = 0;
                return;
            }
            transform.position += Vector3.up * dy;
            isGrounded = false;
        }
    }
}
