/*
 * Gives the body a wall slide and wall kick, applied from FixedUpdate on the instance with
 * authority. Update records airborne jump presses, FindWall probes for a near-vertical surface,
 * and FixedUpdate keeps the last wall seen with its time. It then either kicks, when wall, held
 * direction, buffered press and cooldown all line up, or slows the fall while the player holds
 * into a wall. Public properties expose the slide window, last kick time, wall normal and kick
 * count. Surge, in the same file, builds a self-animating lightning-and-arrow effect from a dash
 * sheet row.
 */
using System.Linq;
using RoR2;
using UnityEngine;

namespace CopyXSurvivor
{
    // Airborne wall slide and wall kick. A wall counts if it was seen within the coyote window,
    // and a jump press counts if it falls within the input buffer. Both need the player to hold
    // toward the wall. The kick pushes away from the wall and up by a share of the jump power.
    public class WallKick : MonoBehaviour
    {
        private CharacterBody body;
        private float nextFx;
        private bool jumpWasDown;
        private Vector3 lastWallNormal;
        private Vector3 lastWallPoint;
        /// <summary>
        /// Times start at -10 so every window and cooldown check fails until a real event sets
        /// them.
        /// </summary>
        private float lastKick = -10f;
        private float lastJumpPress = -10f;
        private float lastWallTime = -10f;
        private float slidingUntil = -10f;

        /// <summary>
        /// Looked up on each access; First throws if no row has the id WallKick.
        /// </summary>
        private static Sheets.MovementRow row => Sheets.Movement.First(r => r.id == "WallKick");

        /// <summary>
        /// True for 0.15 seconds after each slide step, since each step pushes slidingUntil
        /// forward.
        /// </summary>
        public bool Sliding => Time.time < slidingUntil;
        public float LastKickTime => lastKick;
        public Vector3 WallNormal => lastWallNormal;
        public int Kicks { get; private set; }

        private static int Mask => LayerIndex.world.mask.value | LayerIndex.defaultLayer.mask.value;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        // Jump presses are sampled every frame so a press between physics steps is not lost.
        private void Update()
        {
            InputBankTest input = body ? body.inputBank : null;
            if (input == null) return;
            bool jumpDown = input.jump.down;
            bool airborne = body.characterMotor && !body.characterMotor.isGrounded;
            if (jumpDown && !jumpWasDown && airborne) lastJumpPress = Time.time;
            jumpWasDown = jumpDown;
        }

        // Sphere casts in twelve directions at three heights; the closest near-vertical hit wins.
        private bool FindWall(out Vector3 normal, out Vector3 point)
        {
            normal = Vector3.zero;
            point = Vector3.zero;
            CharacterMotor motor = body.characterMotor;
            // Fixed sizes are used when the motor has no capsule collider.
            float radius = motor && motor.capsuleCollider ? motor.capsuleCollider.radius : 0.5f;
            float capsuleHeight = motor && motor.capsuleCollider ? motor.capsuleCollider.height : 1.8f;
            Vector3 foot = body.footPosition;
            float best = float.MaxValue;
            foreach (float h in new[] { 0.35f, capsuleHeight * 0.5f, capsuleHeight * 0.85f })
            {
                Vector3 origin = foot + Vector3.up * h;
                for (int i = 0; i < 12; i++)
                {
                    // Directions are 30 degrees apart around the vertical axis, so twelve cover
                    // the full circle.
                    Vector3 dir = Quaternion.Euler(0f, i * 30f, 0f) * Vector3.forward;
                    // Cast length is the capsule radius plus reach, so reach is measured from the
                    // capsule's surface; the tilt test keeps out floors and ceilings.
                    if (Physics.SphereCast(origin, radius * 0.6f, dir, out RaycastHit hit, radius + row.reach, Mask, QueryTriggerInteraction.Ignore)
                        && Mathf.Abs(hit.normal.y) <= row.maxWallTilt && hit.distance < best)
                    {
                        best = hit.distance;
                        // The normal is flattened to horizontal, so the kick and the hold test
                        // ignore the wall's slope.
                        normal = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
                        point = hit.point;
                    }
                }
            }
            // best stays at MaxValue only when no cast qualified, so it also serves as the found
            // flag.
            return best < float.MaxValue;
        }

        private void FixedUpdate()
        {
            if (body == null || !body.hasEffectiveAuthority) return;
            CharacterMotor motor = body.characterMotor;
            InputBankTest input = body.inputBank;
            if (motor == null || input == null) return;
            if (motor.isGrounded)
            {
                // Landing clears the remembered wall, so the coyote window never carries a wall
                // over from before touching ground.
                lastWallTime = -10f;
                return;
            }
            EntityStateMachine seraph = EntityStateMachine.FindByCustomName(gameObject, "Seraph");
            // No slide or kick while the Seraph machine is in SeraphTransform or the Body machine
            // is in HunterDash.
            if (seraph && seraph.state is States.SeraphTransform) return;
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (bodyMachine && bodyMachine.state is States.HunterDash) return;

            bool onWall = FindWall(out Vector3 wallNormal, out Vector3 wallPoint);
            if (onWall)
            {
                lastWallTime = Time.time;
                lastWallNormal = wallNormal;
                lastWallPoint = wallPoint;
            }
            bool recentWall = Time.time - lastWallTime <= row.coyoteTime;
            Vector3 move = input.moveVector;
            move.y = 0f;
            // Uses the remembered normal, so holding toward a wall still counts during the coyote
            // window. Example: a holdTowardDot of 0.5 accepts input within about 60 degrees of
            // straight into the wall.
            bool holdToward = move.sqrMagnitude > 0.01f && Vector3.Dot(move.normalized, -lastWallNormal) > row.holdTowardDot;

            if (recentWall && holdToward && Time.time - lastJumpPress <= row.inputBuffer && Time.time - lastKick > row.cooldown)
            {
                // Clearing the press, wall and slide times makes one press give one kick and keeps
                // a stale wall from allowing a second.
                lastKick = Time.time;
                lastJumpPress = -10f;
                lastWallTime = -10f;
                slidingUntil = -10f;
                Kicks++;
                // Velocity is replaced, not added to. Example: kickAway 10, jumpPower 15 and
                // kickUpMultiplier 1.2 give 10 along the normal and 18 upward.
                Vector3 kick = lastWallNormal * row.kickAway;
                kick.y = body.jumpPower * row.kickUpMultiplier;
                // Ungrounding for 0.1 seconds keeps the motor from snapping straight back to
                // ground before the upward speed acts.
                motor.Motor.ForceUnground(0.1f);
                motor.velocity = kick;
                if (row.faceAway && body.characterDirection) body.characterDirection.forward = lastWallNormal;
                if (DiveSound.Play("wallkick_sound", gameObject) == null) Util.PlaySound("Play_char_jump", gameObject);
                EffectManager.SpawnEffect(Content.Fx("RoR2/Base/Common/VFX/CharacterLandImpact.prefab"), new EffectData
                {
                    origin = lastWallPoint,
                    rotation = Util.QuaternionSafeLookRotation(lastWallNormal),
                    scale = 1.2f
                }, true);
                return;
            }

            // Slide: cap the fall speed, press into the wall and damp sideways drift.
            if (onWall && holdToward && motor.velocity.y < 0f && Time.time - lastKick > 0.2f)
            {
                Vector3 v = motor.velocity;
                // Taking the max caps downward speed; example: -20 with a slideFallSpeed of -4
                // becomes -4.
                v.y = Mathf.Max(v.y, row.slideFallSpeed);
                v += -wallNormal * 1.5f;
                v.x *= 0.6f;
                v.z *= 0.6f;
                motor.velocity = v;
                // The grab sound plays only when the previous slide window has lapsed.
                if (!Sliding) DiveSound.Play("wallgrab_sound", gameObject);
                slidingUntil = Time.time + 0.15f;
                if (body.characterDirection) body.characterDirection.forward = -wallNormal;
                if (Time.time >= nextFx)
                {
                    nextFx = Time.time + row.slideFxInterval;
                    EffectManager.SimpleEffect(Content.Fx("RoR2/Base/Commando/HitsparkCommando.prefab"), wallPoint + Vector3.up * 0.2f, Util.QuaternionSafeLookRotation(wallNormal), false);
                    // About a third of effect ticks also add a dust burst.
                    if (Random.value < 0.35f)
                        EffectManager.SimpleEffect(Content.Fx("RoR2/Base/Common/VFX/CharacterLandImpact.prefab"), wallPoint, Util.QuaternionSafeLookRotation(wallNormal), false);
                }
            }
        }
    }

/// <summary>
/// Visual only: built by Create under a parent and animated each frame in LateUpdate.
/// </summary>
public class Surge : MonoBehaviour
{
    // Six jittering arcs of seven points each around the player, a flickering arrow sprite on
    // the travel direction and a point light in the surge colour.
    private const int Arcs = 6, Points = 7;
    /// <summary>
    /// Arrow textures are static, loaded once and shared by every surge.
    /// </summary>
    private static Texture2D arrowA, arrowB;
    private readonly System.Collections.Generic.List<LineRenderer> arcs = new System.Collections.Generic.List<LineRenderer>();
    private Transform arrow;
    private Material arrowMat;

    public Vector3 direction = Vector3.forward;
    public float height = 1.1f;
    private Light light;
    private Color color;
    private float nextJitter, born;

    public static Surge Create(Transform parent, Sheets.DashRow row, Vector3 dir, float height)
    {
        var go = new GameObject("CopyXSurge");
        go.transform.SetParent(parent, false);
        go.transform.localPosition = Vector3.up * height;
        var s = go.AddComponent<Surge>();
        s.direction = dir; s.height = height;
        // The colour is parsed from an HTML colour string in the row and tints the arcs and light.
        ColorUtility.TryParseHtmlString(row.surgeLight, out s.color);

        if (arrowA == null) arrowA = Content.LoadPluginTexture("Icons/dash_arrow_a.png");
        if (arrowB == null) arrowB = Content.LoadPluginTexture("Icons/dash_arrow_b.png");
        if (arrowA)
        {
            var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // DestroyImmediate removes the quad's collider at once, so the arrow never takes part
            // in physics.
            Object.DestroyImmediate(quad.GetComponent<Collider>());
            quad.name = "Arrow";
            var mr = quad.GetComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // Each surge gets its own material because LateUpdate changes its texture and alpha
            // per instance.
            s.arrowMat = Content.UnlitMaterial(arrowA, Color.white);
            mr.sharedMaterial = s.arrowMat;
            s.arrow = quad.transform;
            s.arrow.SetParent(go.transform, true);
        }

        // One shared material for all arcs; colour is set per line.
        var mat = Content.Load<Material>(row.surgeLine);
        for (int i = 0; i < Arcs; i++)
        {
            var lineGo = new GameObject("Arc" + i);
            lineGo.transform.SetParent(go.transform, false);
            var lr = lineGo.AddComponent<LineRenderer>();
            // Local-space points keep the arcs moving with the surge object.
            lr.useWorldSpace = false;
            lr.positionCount = Points;
            lr.widthMultiplier = 0.1f;
            // The width curve thins both ends to 30 percent of the middle.
            lr.widthCurve = new AnimationCurve(new Keyframe(0, 0.3f), new Keyframe(0.5f, 1f), new Keyframe(1, 0.3f));
            lr.numCapVertices = 2;
            if (mat) lr.sharedMaterial = mat;
            lr.startColor = lr.endColor = s.color;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            s.arcs.Add(lr);
        }

        s.light = go.AddComponent<Light>();
        s.light.type = LightType.Point;
        s.light.color = s.color;
        s.light.range = 6f;
        s.light.intensity = 4f;

        // born anchors the arrow's grow-in and the flicker phase.
        s.born = Time.time;
        return s;
    }

    private void Jitter()
    {
        for (int i = 0; i < arcs.Count; i++)
        {
            // Each arc starts on a ring of radius 0.45 at a random height within 0.8 of the centre
            // and ends at a random offset from there.
            float ring = Random.Range(0f, Mathf.PI * 2f);
            Vector3 start = new Vector3(Mathf.Cos(ring) * 0.45f, Random.Range(-0.8f, 0.8f), Mathf.Sin(ring) * 0.45f);
            Vector3 end = start + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.6f, 0.6f), Random.Range(-0.5f, 0.5f));
            for (int p = 0; p < Points; p++)
            {
                // Example: with seven points, p = 3 gives a = 0.5, the midpoint; only inner points
                // are displaced, so both ends stay on the straight line.
                float a = p / (float)(Points - 1);
                Vector3 v = Vector3.Lerp(start, end, a);
                if (p > 0 && p < Points - 1) v += Random.insideUnitSphere * 0.16f;
                arcs[i].SetPosition(p, v);
            }
        }
    }

    // The arrow's material is this surge's own.
    private void OnDestroy()
    {
        if (arrowMat) Destroy(arrowMat);
    }

    // Arcs are re-jittered and the arrow texture swapped every 45ms; the light flickers.
    private void LateUpdate()
    {
        // Resetting to identity each frame keeps the arcs and arrow world-aligned whatever the
        // parent's rotation.
        transform.rotation = Quaternion.identity;
        float age = Time.time - born;

        if (Time.time >= nextJitter)
        {
            nextJitter = Time.time + 0.045f;
            Jitter();
            if (arrowMat && arrowB) arrowMat.mainTexture = Random.value < 0.5f ? arrowA : arrowB;
        }

        // flicker spans 0.7 to 1.15: 0.7, plus up to 0.3 from the sine, plus up to 0.15 random;
        // the light intensity therefore runs from 4.25 to 5.375.
        float flicker = 0.7f + 0.3f * Mathf.Abs(Mathf.Sin(age * 41f)) + Random.value * 0.15f;
        light.intensity = 2.5f + 2.5f * flicker;
        PlaceArrow(age, flicker);
    }

    // The arrow sits ahead of the player along the flattened direction, billboarded toward the
    // camera with its up axis on that direction. It grows in over 60ms and wobbles in size.
    private void PlaceArrow(float age, float flicker)
    {
        if (!arrow) return;
        Vector3 axis = direction;
        axis.y = 0;
        // A near-vertical direction has no usable horizontal part, so the parent's forward, or
        // else world forward, is used.
        if (axis.sqrMagnitude < 0.001f) axis = transform.parent ? transform.parent.forward : Vector3.forward;
        axis.Normalize();

        Camera cam = Camera.main;
        Vector3 at = transform.position + axis * 1.1f;
        arrow.position = at;
        if (cam)
        {
            Vector3 view = (at - cam.transform.position).normalized;
            Vector3 up = Vector3.ProjectOnPlane(axis, view);
            // When the axis points nearly along the view, its projection is under 0.2 long and
            // world up is projected instead.
            if (up.sqrMagnitude < 0.04f) up = Vector3.ProjectOnPlane(Vector3.up, view);
            up.Normalize();
            arrow.rotation = Quaternion.LookRotation(view, Vector3.Cross(view, up));
        }
        // Example: at 30ms grow is 0.5, and from 60ms on it stays 1; wobble adds up to 10 percent
        // either way.
        float grow = Mathf.Clamp01(age / 0.06f);
        float wobble = 1f + 0.1f * Mathf.Sin(age * 50f);
        arrow.localScale = new Vector3(1.9f, 1.2f, 1f) * grow * wobble;
        // Alpha is at least 0.925, since flicker is at least 0.7, and clamps to 1 once flicker
        // reaches 1.
        if (arrowMat) arrowMat.color = new Color(1, 1, 1, Mathf.Clamp01(0.75f + 0.25f * flicker));
    }
}
}
