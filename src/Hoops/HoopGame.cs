/*
 * Runs one timed hoop round at a time, with all state held in statics tied to a single machine
 * transform. AddColliders builds the play area once, and Start locks the player in front of the
 * machine and spawns four balls. Each frame, Update drives the countdown, the 60-second clock,
 * shooting and the hand pose; each physics step, FixedUpdate detects baskets, impact sounds and
 * stuck balls. End records tickets and the high score and passes them to the caller's callback,
 * and Update calls Stop four seconds later to remove the balls. Draw paints the HUD from the same
 * fields.
 */
using System;
using System.Collections.Generic;
using WS_HP.FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using UnityEngine.Rendering;

namespace Hoops;

/// <summary>
/// The HOOP HEAT arcade game: a carnival hoop machine where the player shoots
/// against the clock. Click while the meter swings between SHORT and LONG;
/// the middle of the meter sends the ball through the rim. A basket is worth
/// two, and THREE during HEAT TIME, the last seconds of the round.
///
/// Built from thin static boxes only — the balls are the only props with physics.
/// </summary>
internal static class HoopGame
{
    // ---- Geometry, all in the machine's local space: +z is forward (the
    // mouth), so local z runs 0 at the throw line to ~3 at the back board.
    public static readonly Vector3 Rim = new(0f, 2.08f, 2.6f);
    /// <summary>
    /// Only ball centres inside 85% of this radius (0.1785) score, and the rim collider segments
    /// are placed on this same radius.
    /// </summary>
    public const float RimR = 0.21f;                  // inner radius of the rim
    /// <summary>
    /// The player is teleported here: on the centre axis, 0.45 behind the throw line.
    /// </summary>
    public static readonly Vector3 Stand = new(0f, 0f, -0.45f);
    /// <summary>
    /// Balls spawn and respawn around this point above the tray collider, spread across x by up to
    /// ±0.3.
    /// </summary>
    static readonly Vector3 TraySpot = new(0f, 1.0f, 0.36f);
    /// <summary>
    /// This is the ball collider radius, and also the length of each rim segment.
    /// </summary>
    public const float BallR = 0.09f;

    /// <summary>
    /// Turns an asset name into a spawned GameObject. It must be assigned before Start, because
    /// MakeBalls calls it once for each of the four balls.
    /// </summary>
    public static Func<string, GameObject> Loader;

    /// <summary>
    /// High and TotalTickets exist only in these statics and carry over between rounds; in this
    /// class, End is their only writer.
    /// </summary>
    public static int High;
    public static int TotalTickets;

    /// <summary>
    /// Playing stays true through Countdown, Playing and Over, so Start refuses a new round until
    /// Stop returns the state to Off.
    /// </summary>
    enum St { Off, Countdown, Playing, Over }
    static St _st = St.Off;
    static Transform _m;
    /// <summary>
    /// _t0 first holds the countdown start and is reset to the GO moment. _heldAt is both the glide
    /// start and the meter's phase origin, so every pickup restarts the meter at SHORT.
    /// </summary>
    static float _t0, _overAt, _heldAt, _lastShot;
    static int _score, _baskets, _shots;
    /// <summary>
    /// Starts in the past so that no pop text shows before the first basket.
    /// </summary>
    static float _popAt = -10f;
    static string _pop = "";
    static string _title = "HOOP HEAT";
    static int _lastPoints;

    /// <summary>
    /// Per-ball state: Held while kinematic in the hand; Flying from release until the ball is back
    /// at the front; Scored so one flight counts once. LastY and LastV are the previous fixed
    /// step's local height and world velocity, and StuckSince is -1 while the ball is not stuck.
    /// </summary>
    sealed class Ball { public GameObject Go; public Rigidbody Rb; public bool Held, Flying, Scored; public float LastY, ShotAt; public Vector3 LastV; public float StuckSince = -1f; }
    static readonly List<Ball> Balls = new();
    /// <summary>
    /// The one ball in the hand, or null; Shoot and End both clear it.
    /// </summary>
    static Ball _held;

    public static bool Playing => _st != St.Off;
    public const float GameSeconds = 60f;
    public const float HeatSeconds = 10f;        // the closing stretch of every round
    /// <summary>
    /// The last countdown number that beeped, so each of 3, 2 and 1 sounds once.
    /// </summary>
    static int _lastBeep;

    static Action<int, int> _onEnd; // score, tickets
    /// <summary>
    /// Text the caller can set; Draw appends it to the end card's high-score line.
    /// </summary>
    public static string EndNote = "";
    static int _endTickets;
    static bool _endBest;
    /// <summary>
    /// Created by the first MakeBalls call and reused for every later round's balls.
    /// </summary>
    static PhysicMaterial _bouncy;

    // ---- Build: thin invisible colliders ----------------------------------

    public static void AddColliders(GameObject go)
    {
        // Adds one named child box in go's local space, so the colliders move and rotate with the
        // machine.
        void Box(string n, Vector3 p, Vector3 s, Vector3 euler)
        {
            var child = new GameObject("hp_" + n);
            child.transform.SetParent(go.transform, false);
            child.transform.localPosition = p;
            child.transform.localRotation = Quaternion.Euler(euler);
            var c = child.AddComponent<BoxCollider>();
            c.size = s;
        }

        // CLOSED play area: base, ramp, side nets, back wall, board, roof. No
        // ball can clip out and roll across the floor — it bounces until it
        // settles, and the safety net catches a true stall.
        Box("Base", new Vector3(0, 0.41f, 1.45f), new Vector3(1.24f, 0.82f, 2.9f), Vector3.zero);
        Box("Ramp", new Vector3(0, 0.99f, 1.65f), new Vector3(1.12f, 0.04f, 2.55f), new Vector3(-7, 0, 0));
        // Return tray at the mouth — misses roll back down the ramp and land
        // here, ready to be picked up again.
        Box("Tray", new Vector3(0, 0.86f, 0.34f), new Vector3(1.0f, 0.08f, 0.32f), Vector3.zero);
        // The lip at z 0.17 and the panel in front of it close the front edge of the tray.
        Box("TrayLip", new Vector3(0, 0.92f, 0.17f), new Vector3(1.04f, 0.16f, 0.04f), Vector3.zero);
        Box("Panel", new Vector3(0, 0.85f, 0.08f), new Vector3(1.24f, 0.12f, 0.2f), Vector3.zero);

        // The side nets at x ±0.6 stand inside the safety net's |x| > 0.8 limit, so a ball only
        // counts as out of bounds once it is past them.
        Box("NetL", new Vector3(-0.6f, 1.85f, 1.6f), new Vector3(0.04f, 2.1f, 2.6f), Vector3.zero);
        Box("NetR", new Vector3(0.6f, 1.85f, 1.6f), new Vector3(0.04f, 2.1f, 2.6f), Vector3.zero);
        Box("Back", new Vector3(0, 1.42f, 2.95f), new Vector3(1.24f, 1.2f, 0.06f), Vector3.zero);
        // The backboard with the rim on it.
        Box("Board", new Vector3(0, 2.32f, 2.88f), new Vector3(1.05f, 0.72f, 0.04f), Vector3.zero);
        Box("Score", new Vector3(0, 3.1f, 2.92f), new Vector3(1.3f, 0.7f, 0.2f), Vector3.zero);
        Box("Roof", new Vector3(0, 3.3f, 1.6f), new Vector3(1.24f, 0.05f, 2.6f), Vector3.zero);
        // A small block joining the rim to the board, just below the rim height of 2.08.
        Box("Bracket", new Vector3(0, 2.07f, 2.74f), new Vector3(0.12f, 0.03f, 0.27f), Vector3.zero);

        // Rim hoop: 16 short segments in a ring around the hole (r 0.21 to the
        // inside of the iron) so the ball bounces off the rim, not through it.
        const int seg = 16;
        // Each box sits on the ring at angle a and is yawed by -a in degrees, which lays its long
        // local z axis along the tangent. Sixteen lengths of 0.09 make 1.44 against a
        // circumference of about 1.32, so neighbouring segments overlap and leave no gap.
        for (var i = 0; i < seg; i++)
        {
            var a = i / (float)seg * Mathf.PI * 2f;
            var h = Rim + new Vector3(Mathf.Cos(a) * RimR, 0, Mathf.Sin(a) * RimR);
            Box("Rim" + i, h, new Vector3(0.024f, 0.024f, BallR),
                new Vector3(0, -a * Mathf.Rad2Deg, 0));
        }

        // Digits.Build is given the same machine object that Start and Score later pass to
        // Digits.Show for Score, Time and High.
        Digits.Build(go);
    }

    // ---- Lifecycle ---------------------------------------------------------

    public static void Start(Transform machine, string title, Action<int, int> onEnd)
    {
        // Ignored while any round is live, including during the four-second end card.
        if (Playing || machine == null) return;
        _m = machine;
        _title = title;
        _onEnd = onEnd;
        _score = _baskets = _shots = _lastBeep = 0;
        _st = St.Countdown;
        // The countdown is timed from here; Update resets _t0 at GO.
        _t0 = Time.time;
        _pop = "";
        var player = Player.Local;
        // Player setup is wrapped in a try so the round still starts if a player singleton fails.
        // Only the step that throws, and the steps after it, are skipped.
        try
        {
            var mv = PlayerSingleton<PlayerMovement>.Instance;
            var spot = _m.TransformPoint(Stand);
            // The yaw looks along the machine's +z axis, from the stand toward the rim.
            var yaw = Quaternion.LookRotation(_m.forward, Vector3.up);
            mv?.Teleport(spot, yaw, true);
            if (mv != null) mv.CanMove = false;
            // Push the body yaw too, so the player faces the machine.
            if (player != null) player.transform.rotation = yaw;
            // Aims the camera at a point 0.25 below the rim.
            PlayerSingleton<PlayerCamera>.Instance?.LookAt(_m.TransformPoint(Rim + new Vector3(0f, -0.25f, 0f)), 0.25f);
            PlayerSingleton<PlayerInventory>.Instance?.SetEquippingEnabled(false);
        }
        catch { }
        // Balls are spawned after _m is set, because MakeBalls places them through it.
        MakeBalls();
        Digits.Show(_m.gameObject, "Score", 0);
        Digits.Show(_m.gameObject, "Time", (int)GameSeconds);
        Digits.Show(_m.gameObject, "High", High);
        HoopSound.Play(HoopSound.Beep, _m.TransformPoint(Rim), 0.3f);
    }

    public static void Stop()
    {
        // A second call does nothing, so the end-card timeout and outside callers can both call
        // Stop.
        if (_st == St.Off) return;
        _st = St.Off;
        foreach (var b in Balls) if (b.Go != null) UnityEngine.Object.Destroy(b.Go);
        Balls.Clear();
        _held = null;
        // Movement and equipping are restored; the body rotation and camera are left as Start set
        // them.
        try
        {
            var mv = PlayerSingleton<PlayerMovement>.Instance;
            if (mv != null) mv.CanMove = true;
            PlayerSingleton<PlayerInventory>.Instance?.SetEquippingEnabled(true);
        }
        catch { }
    }

    static void MakeBalls()
    {
        if (_bouncy == null)
        {
            // A basketball: hard and LIVELY — it should bounce, not roll.
            _bouncy = new PhysicMaterial("hp_ball")
            {
                bounciness = 0.62f,
                dynamicFriction = 0.45f,
                staticFriction = 0.5f,
                bounceCombine = PhysicMaterialCombine.Average,
            };
        }
        // Four balls, spaced 0.2 apart across x from -0.3 to 0.3, dropped 0.05 above the tray
        // spot.
        for (var i = 0; i < 4; i++)
        {
            var go = Loader("AB_Ball.glb");
            go.name = "hp_Ball";
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = ShadowCastingMode.On;
                // Paint the light materials one basketball colour.
                foreach (var m in r.sharedMaterials)
                {
                    // Only materials with red above 0.5 and green above 0.3 are recoloured. Both
                    // color and, where the shader has it, _BaseColor get the same orange.
                    if (m != null && m.color.r > 0.5f && m.color.g > 0.3f)
                    {
                        var c = m.color = new Color(0.78f, 0.27f, 0.05f);
                        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
                    }
                }
            }
            var sc = go.AddComponent<SphereCollider>();
            sc.radius = BallR;
            sc.material = _bouncy;
            var rb = go.AddComponent<Rigidbody>();
            rb.mass = 0.6f;
            rb.drag = 0.02f;       // an orange through the air, not lead
            rb.angularDrag = 0.3f; // keeps its spin after it leaves your hand
            // Interpolation smooths the drawn position between physics steps.
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            // Continuous Dynamic so a fast ball doesn't tunnel through the thin boards.
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            go.transform.position = _m.TransformPoint(TraySpot + new Vector3(-0.3f + i * 0.2f, 0.05f, 0));
            Balls.Add(new Ball { Go = go, Rb = rb });
        }
    }

    // ---- Per-frame ---------------------------------------------------------

    public static void Update()
    {
        if (_st == St.Off) return;
        // If the machine is destroyed mid-round, the round is torn down rather than left pointing
        // at a dead transform.
        if (_m == null) { Stop(); return; }

        try
        {
            // Movement is forced off every frame while a round is live, not just once in Start.
            var mv = PlayerSingleton<PlayerMovement>.Instance;
            if (mv != null && mv.CanMove) mv.CanMove = false;
        }
        catch { }

        var now = Time.time;
        switch (_st)
        {
            case St.Countdown:
            {
                // rem runs from 3 down to 0, and CeilToInt turns it into 3, 2, 1. The beep fires
                // when that number changes: rem 2.4 gives 3, then rem 1.9 gives 2.
                var rem = 3f - (now - _t0);
                var n = Mathf.CeilToInt(rem);
                if (n != _lastBeep && n > 0)
                {
                    _lastBeep = n;
                    HoopSound.Play(HoopSound.Beep, Cam().position, 0.25f);
                }
                if (rem <= 0f)
                {
                    _st = St.Playing;
                    _t0 = now; // the 60 seconds start AT "GO", not at the walk-up
                    HoopSound.Play(HoopSound.Go, Cam().position, 0.3f);
                }
                // A ball goes into the hand during the countdown, so the meter is already swinging
                // at GO, although Shoot can only be reached in Playing.
                HoldNext();
                break;
            }
            case St.Playing:
            {
                // remain counts from GO. The shown time is rounded up and clamped at 0, so 59.2
                // seconds left shows 60.
                var remain = GameSeconds - (now - _t0);
                Digits.Show(_m.gameObject, "Time", Mathf.Max(0, Mathf.CeilToInt(remain)));
                HoldNext();
                // Shoot needs the cursor LOCKED (game mode) — otherwise a click
                // meant for a menu would launch a shot.
                if (!Cursor.visible && Keys.MouseDown(0) && _held != null && now - _lastShot > 0.25f)
                    Shoot();
                // End runs only once, because it moves the state to Over.
                if (remain <= 0f)
                    End();
                break;
            }
            case St.Over:
                // The end card stays for four seconds before Stop removes the balls and frees the
                // player.
                if (now - _overAt > 4f) Stop();
                break;
        }
        // X ends the round early from the countdown or from play; End still grants tickets for the
        // score so far, at least one.
        if (_st != St.Off && FortifyApi.KeyDown(KeyCode.X) && _st != St.Over) End();
        // Runs after the state switch, so a ball picked up this frame starts gliding at once;
        // after End, _held is null and nothing moves.
        PoseHeld();
    }

    /// <summary>
    /// Scoring is done in FIXED time against the rim position in the machine's
    /// local space. Enter = the ball crossed the rim plane heading DOWN while
    /// inside the ring.
    /// </summary>
    public static void FixedUpdate()
    {
        if (_st == St.Off || _m == null) return;
        foreach (var b in Balls)
        {
            // Held balls are kinematic and skipped here, so they neither clank nor score.
            if (b.Go == null || b.Held) continue;
            var pos = b.Go.transform.position;
            var vel = b.Rb.velocity;

            // one clang per impact (dv spikes), nothing while just rolling
            if ((vel - b.LastV).magnitude > 2.2f)
            {
                var p = _m.InverseTransformPoint(pos);
                var rrel = new Vector2(p.x - Rim.x, p.z - Rim.z);
                if (Mathf.Abs(p.y - Rim.y) < 0.15f && Mathf.Abs(rrel.magnitude - RimR) < 0.14f)
                    HoopSound.Play(HoopSound.Clank, pos, 0.35f);          // rubbed the iron
                else if (p.z > 2.75f && p.y > 1.9f)
                    HoopSound.Play(HoopSound.Board, pos, 0.4f);           // the board
                else
                    HoopSound.Play(HoopSound.Bounce, pos,
                        Mathf.Clamp01((vel - b.LastV).magnitude / 8f) * 0.25f);
            }
            b.LastV = vel;

            // Scoring works in machine-local space, so the rim test holds however the machine is
            // placed or turned.
            var le = _m.InverseTransformPoint(pos);
            // A basket: the ball in flight crossed the rim plane going down while the round is in
            // play, so a ball that drops under the end card leaves the paid-out score as it is.
            if (_st == St.Playing && b.Flying && !b.Scored && b.LastY > Rim.y && le.y <= Rim.y && vel.y < 0f)
            {
                var rel = new Vector2(le.x - Rim.x, le.z - Rim.z);
                // Inside most of the ring counts.
                if (rel.magnitude < RimR * 0.85f)
                {
                    b.Scored = true;
                    Score(pos);
                }
            }
            b.LastY = le.y;

            // A shot that has come back down to the front is no longer in flight.
            if (b.Flying && le.z < 0.75f && le.y < 1.25f && Time.time - b.ShotAt > 0.6f)
                b.Flying = false;

            // SAFETY NET: if a ball is out of bounds (behind the back wall, past
            // the side nets, off the floor or roof) or lies still deep in the
            // machine for a beat, reset it to the tray.
            var oob = Mathf.Abs(le.x) > 0.8f || le.z < -0.6f || le.z > 3.2f || le.y < 0.3f || le.y > 4f;
            // A ball slower than about 0.22 m/s (0.05 squared) past z 0.75 counts as wedged. Balls
            // resting in the tray are in front of that line, so they never count.
            var wedged = vel.sqrMagnitude < 0.05f && le.z > 0.75f;
            if (oob || wedged)
            {
                // An out-of-bounds ball resets on this same step. A wedged ball must stay still
                // for 1.2 seconds from its first still step, and any movement resets that timer.
                if (b.StuckSince < 0f) b.StuckSince = Time.time;
                if (oob || Time.time - b.StuckSince > 1.2f)
                {
                    b.Rb.velocity = Vector3.zero;
                    // Respawns at a random x within ±0.3 of the tray spot, 0.1 above it, with
                    // velocity zeroed. Scored is left as it is and cleared on the next pickup.
                    b.Go.transform.position = _m.TransformPoint(TraySpot + new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), 0.1f, 0));
                    b.Flying = false;
                    b.StuckSince = -1f;
                }
            }
            else b.StuckSince = -1f;
        }
    }

    static Transform Cam()
    {
        // Falls back to the machine transform when there is no main camera, so the hand point and
        // sound positions are still defined.
        var c = Camera.main;
        return c != null ? c.transform : _m;
    }

    /// <summary>Hold the tray ball lying closest to the centre.</summary>
    static void HoldNext()
    {
        if (_held != null) return;
        Ball best = null;
        // Candidates must be in the front zone (z under 0.75, height under 1.4); the smallest |x|
        // wins, starting from a cutoff of 9.
        var bd = 9f;
        foreach (var b in Balls)
        {
            if (b.Go == null || b.Held || b.Flying) continue;
            var p = _m.InverseTransformPoint(b.Go.transform.position);
            if (p.z >= 0.75f || p.y >= 1.4f) continue;
            var d = Mathf.Abs(p.x);
            if (d < bd) { bd = d; best = b; }
        }
        if (best != null)
        {
            _held = best;
            best.Held = true;
            best.Scored = false; // a fresh trip through the hole counts again
            // Made kinematic so physics stops moving it and PoseHeld alone places it.
            best.Rb.isKinematic = true;
            // Restarts both the glide and the meter phase.
            _heldAt = Time.time;
        }
    }

    static Vector3 HandPos()
    {
        // Where the camera is NOW (called every frame, not cached at Start) —
        // the first-person camera moves the head around.
        var cam = Cam();
        // The hand point is 0.42 ahead of the camera, 0.2 below and 0.12 to the right.
        return cam.position + cam.forward * 0.42f - cam.up * 0.2f + cam.right * 0.12f;
    }

    /// <summary>Glide (don't snap) to the hand while held.</summary>
    static void PoseHeld()
    {
        if (_held?.Go == null) return;
        // t ramps from 0 to 1 over 0.15 seconds and is applied each frame to the current position.
        // The ball eases in quickly and sits exactly at the hand from 0.15 seconds on.
        var t = Mathf.Clamp01((Time.time - _heldAt) / 0.15f);
        _held.Go.transform.position = Vector3.Lerp(_held.Go.transform.position, HandPos(), t);
    }

    /// <summary>The meter: 0..1 and back, at a speed that makes the middle a beat.</summary>
    public static float Meter => Mathf.PingPong((Time.time - _heldAt) * 1.8f, 1f);

    static void Shoot()
    {
        var b = _held;
        _held = null;
        _lastShot = Time.time;
        _shots++;

        var origin = HandPos();
        // Aims 0.02 past the rim's centre, toward the board.
        var target = _m.TransformPoint(Rim + new Vector3(0, 0, 0.02f));
        var d = target - origin;
        var flat = new Vector3(d.x, 0, d.z);

        // Aim by the (flattened) camera, a hair toward the hoop — so where you
        // look is where it goes, and TRYING is the skill.
        var lf = Cam().forward;
        lf.y = 0;
        var dir = Vector3.Slerp(flat.normalized, lf.normalized, 0.22f).normalized;

        // Launch at a fixed 52-degree arc and solve for the speed that carries
        // the ball to the rim.
        const float launch = 52f * Mathf.Deg2Rad;
        // For launch angle θ, a rise of y over distance h needs v² = g h² / (2 cos²θ (h tanθ −
        // y)). At 52° with h 3 and y 0.5, that is about 5.9 m/s. When the denominator drops to
        // 0.01 or below, 6 m/s is used.
        var h = flat.magnitude;
        var y = d.y;
        var den = 2f * Mathf.Cos(launch) * Mathf.Cos(launch) * (h * Mathf.Tan(launch) - y);
        var vBase = den > 0.01f ? Mathf.Sqrt(9.81f * h * h / den) : 6f;
        var meter = Meter;                 // 0..1: left SHORT, middle GOOD, right LONG
        // Meter 0 gives 0.87 of the solved speed, 0.5 gives exactly 1.0 and 1 gives 1.13.
        var vel = vBase * (0.87f + 0.26f * meter);
        var kick = dir * (vel * Mathf.Cos(launch)) + Vector3.up * (vel * Mathf.Sin(launch));

        // The ball is moved to the hand point before release, so the real start matches the point
        // the launch was solved from.
        b.Held = false;
        b.Flying = true;
        b.Scored = false;
        b.ShotAt = Time.time;
        b.Rb.isKinematic = false;
        b.Go.transform.position = origin;
        b.Rb.velocity = kick;
        // Spin of 8 rad/s about the horizontal axis across the shot direction.
        b.Rb.angularVelocity = Vector3.Cross(Vector3.up, dir) * -8f;
        // LastY and LastV are seeded so the next fixed step neither sees a false rim crossing nor
        // reads the launch as an impact.
        b.LastY = _m.InverseTransformPoint(origin).y;
        b.LastV = kick;

        HoopSound.Play(HoopSound.Toss, origin, 0.18f);
    }

    static void Score(Vector3 at)
    {
        // A basket is worth two while 50 seconds or less have passed since GO, and three after
        // that; a basket at 52 seconds scores 3.
        var two = Time.time - _t0 <= GameSeconds - HeatSeconds;
        var pts = two ? 2 : 3;
        _score += pts;
        _baskets++;
        _lastPoints = pts;
        _pop = two ? "+2" : "+3  HEAT!";
        _popAt = Time.time;
        Digits.Show(_m.gameObject, "Score", _score);
        HoopSound.Play(HoopSound.Swish, at, 0.4f);
    }

    static void End()
    {
        _st = St.Over;
        _overAt = Time.time;
        _held = null;
        HoopSound.Play(HoopSound.Buzzer, Cam().position, 0.3f);

        // Tickets: one per two points (rounded down, never none).
        var tickets = Mathf.Max(1, _score / 2);
        // A tie neither replaces the high score nor counts as a new best.
        var best = _score > High;
        if (best) { High = _score; Digits.Show(_m.gameObject, "High", High); }
        TotalTickets += tickets;
        _endTickets = tickets;
        _endBest = best;
        HoopSound.Play(HoopSound.Tickets, _m.TransformPoint(new Vector3(0.45f, 0.7f, -0.02f)), 0.25f);

        // A failing callback is swallowed; the round is already recorded as over.
        try { _onEnd?.Invoke(_score, tickets); } catch { }
    }

    /// <summary>
    /// One-line debug dump of the round state, baskets over shots, and the meter.
    /// </summary>
    public static string State() => $"st={_st} score={_score} baskets={_baskets}/{_shots} high={High} tickets={TotalTickets} held={_held != null} meter={Meter:0.00}";

    /// <summary>Dev: shoot a held ball at an arbitrary meter (0=SHORT .. 1=LONG) without the timing.</summary>
    public static string DevShot(float meter)
    {
        if (_held == null) return "no ball in hand";
        // Moving the phase origin back by meter/1.8 makes the elapsed phase equal meter. PingPong
        // returns that value unchanged for 0 to 1, so Shoot reads exactly it.
        _heldAt = Time.time - meter / 1.8f; // 1.8 is the meter's swing speed (see above)
        Shoot();
        return "shot at " + meter.ToString();
    }

    // ---- HUD ---------------------------------------------------------------

    public static void Draw()
    {
        if (_st == St.Off) return;
        if (Cursor.visible) return; // don't cover the crosshair (we're in the menu)
        var sw = Screen.width;
        var sh = Screen.height;
        // Every size scales from a 1080-pixel-high layout. At 1440 pixels high, k is about 1.33
        // and the top bar is about 827 wide.
        var k = sh / 1080f;
        var ink = new Color(0.03f, 0.06f, 0.13f, 0.74f);
        var gold = new Color(1f, 0.55f, 0.1f);
        var now = Time.time;

        // Top bar: title, score, time.
        var bar = new Rect(sw / 2f - 310 * k, 18 * k, 620 * k, 58 * k);
        Ui.Fill(bar, ink);
        Ui.Fill(new Rect(bar.x, bar.yMax - 2 * k, bar.width, 2 * k), gold);
        Ui.Text(new Rect(bar.x + 18 * k, bar.y, 240 * k, bar.height), _title, Mathf.RoundToInt(20 * k), gold, TextAnchor.MiddleLeft, true);

        // Shows the full 60 during the countdown and 0 on the end card.
        var remain = _st == St.Playing ? Mathf.Max(0f, GameSeconds - (now - _t0)) : (_st == St.Countdown ? GameSeconds : 0f);
        var inHeat = _st == St.Playing && remain <= HeatSeconds;
        Ui.Text(new Rect(bar.x, bar.y, bar.width - 18 * k, bar.height),
            $"SCORE {_score}    TIME {Mathf.CeilToInt(remain)}",
            Mathf.RoundToInt(18 * k), inHeat ? new Color(1f, 0.45f, 0.3f) : Color.white, TextAnchor.MiddleRight, true);

        // Countdown, HEAT, pop.
        if (_st == St.Countdown)
        {
            var n = Mathf.CeilToInt(3f - (now - _t0));
            Shadow(new Rect(0, sh * 0.30f, sw, 140 * k), n > 0 ? n.ToString() : "GO!", Mathf.RoundToInt(110 * k), Color.white);
            Shadow(new Rect(0, sh * 0.30f + 130 * k, sw, 40 * k), "Click when the meter hits the orange", Mathf.RoundToInt(22 * k), new Color(1, 1, 1, 0.9f));
        }
        if (inHeat && _st == St.Playing)
        {
            // Alpha pulses between 0.2 and 1.0 roughly 1.3 times a second.
            var pulse = 0.6f + 0.4f * Mathf.Sin(now * 8f);
            Shadow(new Rect(0, 90 * k, sw, 40 * k), "HEAT TIME - 3 POINTS A BASKET", Mathf.RoundToInt(22 * k), new Color(1f, 0.45f, 0.2f, pulse));
        }
        var age = now - _popAt;
        if (age < 0.9f && _pop.Length > 0)
        {
            // f fades from 1 to 0 over 0.9 seconds, while the text shrinks from 90 to 70 scaled
            // pixels and rises.
            var f = 1f - age / 0.9f;
            Shadow(new Rect(0, sh * 0.36f - age * 60 * k, sw, 90 * k), _pop, Mathf.RoundToInt((70 + 20 * f) * k),
                new Color(1f, _lastPoints == 3 ? 0.55f : 0.85f, 0.2f, f));
        }

        // The meter — only while there's a ball to hold.
        if (_st == St.Playing && _held != null)
        {
            var w = 420 * k;
            var h = 16 * k;
            var r = new Rect(sw / 2f - w / 2f, sh - 190 * k, w, h);
            Ui.Fill(new Rect(r.x - 4 * k, r.y - 4 * k, r.width + 8 * k, r.height + 8 * k), ink);
            Ui.Fill(r, new Color(1f, 1f, 1f, 0.16f));
            // The good zone around the middle — that's the whole game.
            Ui.Fill(new Rect(r.x + w * 0.36f, r.y, w * 0.28f, h), new Color(0.4f, 0.9f, 0.55f, 0.55f));
            // The green band covers meter 0.36 to 0.64 (speeds 0.964 to 1.036 of the solved
            // launch); gold covers 0.45 to 0.55 (0.987 to 1.013).
            Ui.Fill(new Rect(r.x + w * 0.45f, r.y, w * 0.10f, h), gold);
            // The marker tracks the same Meter value that Shoot reads, so where it sits on the
            // click is the power used.
            var x = r.x + Meter * w;
            Ui.Fill(new Rect(x - 2.5f * k, r.y - 8 * k, 5 * k, h + 16 * k), Color.white);
            Ui.Text(new Rect(r.x - 90 * k, r.y - 6 * k, 80 * k, 28 * k), "SHORT", Mathf.RoundToInt(12 * k), new Color(1, 1, 1, 0.7f), TextAnchor.MiddleRight, true);
            Ui.Text(new Rect(r.xMax + 10 * k, r.y - 6 * k, 80 * k, 28 * k), "LONG", Mathf.RoundToInt(12 * k), new Color(1, 1, 1, 0.7f), TextAnchor.MiddleLeft, true);
        }

        // End card.
        if (_st == St.Over)
        {
            // Fades in over the first third of a second of the four-second card.
            var a = Mathf.Clamp01((now - _overAt) * 3f);
            var r = new Rect(sw / 2f - 300 * k, sh * 0.26f, 600 * k, 250 * k);
            Ui.Fill(r, new Color(0.03f, 0.06f, 0.13f, 0.85f * a));
            Ui.Fill(new Rect(r.x, r.y, r.width, 4 * k), new Color(1, 0.55f, 0.1f, a));
            Ui.Text(new Rect(r.x, r.y + 18 * k, r.width, 30 * k), "FINAL SCORE", Mathf.RoundToInt(18 * k), new Color(1, 0.6f, 0.15f, a), TextAnchor.MiddleCenter, true, true);
            Ui.Text(new Rect(r.x, r.y + 50 * k, r.width, 90 * k), _score.ToString(), Mathf.RoundToInt(80 * k), new Color(1, 1, 1, a), TextAnchor.MiddleCenter, true, true);
            Ui.Text(new Rect(r.x, r.y + 140 * k, r.width, 30 * k), $"{_baskets} of {_shots} shots    {_endTickets} tickets", Mathf.RoundToInt(20 * k), new Color(1, 1, 1, 0.9f * a), TextAnchor.MiddleCenter, false, true);
            var msg = _endBest ? "NEW HIGH SCORE!" : $"High score {High}";
            if (EndNote.Length > 0) msg += "    " + EndNote;
            Ui.Text(new Rect(r.x, r.y + 180 * k, r.width, 40 * k), msg, Mathf.RoundToInt(22 * k),
                _endBest ? new Color(1f, 0.8f, 0.25f, a) : new Color(0.75f, 0.80f, 0.90f, a), TextAnchor.MiddleCenter, true, true);
        }

        // Hint.
        if (_st == St.Playing)
            Ui.Text(new Rect(28 * k, sh - 128 * k, 400 * k, 28 * k), "[Click] Shoot    [X] Stop", Mathf.RoundToInt(16 * k), new Color(1, 1, 1, 0.85f), TextAnchor.MiddleLeft, true);
    }

    /// <summary>Big title text with a black shadow — readable over the game world.</summary>
    static void Shadow(Rect r, string t, int size, Color c)
    {
        // The shadow copy is offset 2 right and 3 down at 55% of the text alpha, and drawn first
        // so the text sits on top.
        Ui.Text(new Rect(r.x + 2, r.y + 3, r.width, r.height), t, size, new Color(0, 0, 0, c.a * 0.55f), TextAnchor.MiddleCenter);
        Ui.Text(r, t, size, c, TextAnchor.MiddleCenter);
    }
}
