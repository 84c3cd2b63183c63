/*
 * Drives a physics-based 2D character once per fixed step. It first probes the tile column around
 * it for ladders, doors and walls. It then casts downward for ground and stepable objects and
 * diffs those contacts against the previous step to send enter, exit and stay events. Last, it
 * runs the base actor step before building the body velocity from horizontal input, per-step
 * acceleration limits, gravity and any queued impulse, which is used up each step. Grabbing a
 * ladder makes the body kinematic, and a kinematic body has its motion cleared each step instead
 * of integrated.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using static Collisions;
using static Layers;


public class Character : Actor, ICharacter, ILadderUser, IGroundUser, IDeathListener {
    // Components & co
    protected Collider2D    _collider;
    protected Rigidbody2D   _body;
    protected GameObject    _pivot;
    // Steppables storage
    private static List<IStepListener>      _stepListeners;
    // Motion settings
    private float   _groundNominalVelocity;
    private float   _groundAcceleration;
    private float   _groundDeceleration;
    private float   _airNominalVelocity;
    private float   _airAcceleration;
    private float   _airDeceleration;
    private float   _fallAcceleration;
    private float   _fallVelocityLimit;
    // Motion state
    private float                       _hMove;
    private bool                        _gravityEnabled;
    private bool                        _direction;
    private bool                        _isFlying;
    private Vector2                     _impulse;
    private int                         _mudCount;
    private int                         _iceCount;
    /// <summary>
    /// Number of valid leading entries in _newStepables from the last DetectGround; the rest of the
    /// buffer is null.
    /// </summary>
    private int                         _nbNewStepable;
    /// <summary>
    /// Fixed ten-slot buffer reused every fixed step; DetectGround ignores stepables past the
    /// tenth.
    /// </summary>
    private GameObject[]                _newStepables;
    /// <summary>
    /// Stepables in contact as of the last fixed step; diffing this list against _newStepables
    /// produces the enter and exit events.
    /// </summary>
    private List<GameObject>            _stepables;
    protected Collider2D                _ladderBehind;
    protected Collider2D                _ladderBelow;
    protected Collider2D                _doorBehind;
    /// <summary>
    /// Velocity reported to the animator. It is zeroed before base.FixedUpdate each step and raised
    /// by KinematicMove, and its x is overwritten by the input speed when the body is dynamic.
    /// </summary>
    private Vector2                     _animationVelocity;
    private Collider2D                  _ladder;
    private bool                        _isTouchingGround;
    private bool                        _isOnGround;
    private bool                        _wasOnGround;
    private bool                        _wallBelow;

    public float            groundNominalVelocity   {get {return _groundNominalVelocity;}   set {_groundNominalVelocity = value;}}
    public float            groundAcceleration      {get {return _groundAcceleration;}      set {_groundAcceleration = value;}}
    public float            groundDeceleration      {get {return _groundDeceleration;}      set {_groundDeceleration = value;}}
    public float            airNominalVelocity      {get {return _airNominalVelocity;}      set {_airNominalVelocity = value;}}
    public float            airAcceleration         {get {return _airAcceleration;}         set {_airAcceleration = value;}}
    public float            airDeceleration         {get {return _airDeceleration;}         set {_airDeceleration = value;}}
    public float            fallAcceleration        {get {return _fallAcceleration;}        set {_fallAcceleration = value;}}
    public float            fallVelocityLimit       {get {return _fallVelocityLimit;}       set {_fallVelocityLimit = value;}}
    /// <summary>
    /// Teleporting clears input, pending impulse and body velocity, so no momentum carries over to
    /// the new spot.
    /// </summary>
    public override Vector2 position                {set {ClearMove(); transform.position = value;}}
    public Vector2          extents                 {get {return _collider.bounds.extents;}}
    public Vector2          velocity                {get {return _body.velocity;}}
    public bool             isFlying                {get {return _isFlying;} set {_isFlying = value;}}
    public bool             isTouchingGround        {get {return _isTouchingGround;}}
    /// <summary>
    /// Reports false while holding a ladder even if ground was detected underneath.
    /// </summary>
    public bool             isOnGround              {get {return _isOnGround && _ladder == null;}}
    public bool             wasOnGround             {get {return _wasOnGround;}}
    public Collider2D       ladderBehind            {get {return _ladderBehind;}}
    public Collider2D       ladderBelow             {get {return _ladderBelow;}}
    public Collider2D       doorBehind              {get {return _doorBehind;}}
    public Collider2D       ladder                  {get {return _ladder;}}
    public bool             isOnLadder              {get {return _ladder != null;}}
    public bool             isKinematic             {get {return _body.isKinematic;} set {_body.isKinematic = value;}}
    public bool             isOnMud                 {get {return _mudCount != 0;}}
    public bool             isOnIce                 {get {return _iceCount != 0;}}
    public bool             direction {
        get {return _direction;}
        set {
            _direction = value;
            if (_pivot) {
                // The quaternion (0, 1, 0, 0) is a half-turn about Y, mirroring everything under
                // the pivot so the character faces left while the root stays unrotated.
                _pivot.transform.localRotation = _direction ? Quaternion.identity : new Quaternion(0f, 1f, 0f, 0f);
            }
        }
    }
    public bool             isAffectedByGravity     {get {return _gravityEnabled;} set {_gravityEnabled = value;}}
    public bool             hasWallBelow            {get {return _wallBelow;}}
    public ReadOnlyCollection<GameObject> stepables {get {return _stepables.AsReadOnly();}}

    /*
     * Initialization
     */
    static Character() {
        // One scratch list shared by all characters for GetComponents results; every notification
        // loop clears it after use.
        _stepListeners = new List<IStepListener>(10);
    }
    
    /// <summary>
    /// Zero matches either sign, so SameSign(0, -3) and SameSign(2, 0) are both true; only strictly
    /// opposite signs return false.
    /// </summary>
    protected static bool SameSign(float a, float b) {
        if ((a > 0f && b < 0f) || (a < 0f && b > 0f)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Per axis, the impulse wins when its sign opposes the current value or its magnitude is
    /// larger, and a zero impulse leaves the axis alone. E.g. current (4, -2) with impulse (1, 5)
    /// gives (4, 5): x keeps the stronger same-sign 4, y flips to 5.
    /// </summary>
    protected static Vector2 CombineImpulse(Vector2 current, Vector2 impulse) {
        if (!SameSign(current.x, impulse.x) || Mathf.Abs(current.x) < Mathf.Abs(impulse.x)) {
            current.x = impulse.x;
        }
        if (!SameSign(current.y, impulse.y) || Mathf.Abs(current.y) < Mathf.Abs(impulse.y)) {
            current.y = impulse.y;
        }

        return current;
    }

    /// <summary>
    /// Moves the body's x velocity one step toward the target _hMove * nominalVelocity, negated
    /// when facing left; FixedUpdate passes acceleration and deceleration already scaled to
    /// per-step amounts.
    /// </summary>
    public float ComputeHorizontalVelocity(float nominalVelocity, float acceleration, float deceleration) {
        float   xVelocity = _body.velocity.x;
        float   hVelocity = _hMove * nominalVelocity;
        float   velocity = _direction ? hVelocity : -hVelocity;
        float   resultVelocity = xVelocity;

        if (Mathf.Approximately(velocity, xVelocity)) {
            // Nothing to do
            resultVelocity = velocity;
        } else if (SameSign(velocity, xVelocity) && Mathf.Abs(xVelocity) < Mathf.Abs(velocity)) {
            // Speeding up in the target's direction, capped at the target: target 5, current 4.8
            // and acceleration 0.5 give 5.3, clamped to 5.
            resultVelocity += velocity > 0f ? acceleration : -acceleration;
            if (Mathf.Abs(resultVelocity) > Mathf.Abs(velocity)) {
                resultVelocity = velocity;
            }
        } else {
            // Otherwise brake against the current motion: target 5, current 6 and deceleration 2
            // give 4, then raised back to 5, since braking toward a same-sign target stops at it.
            resultVelocity += xVelocity > 0f ? -deceleration : deceleration;
            // When reversing or stopping, braking that crosses or reaches zero lands on exactly 0;
            // current 0.5 with deceleration 1 would give -0.5 and becomes 0, and the next step
            // accelerates from there.
            if (!SameSign(velocity, xVelocity) || Mathf.Approximately(velocity, 0f)) {
                if (!SameSign(resultVelocity, xVelocity) || Mathf.Approximately(resultVelocity, 0f)) {
                    resultVelocity = 0f;
                }
            } else if (Mathf.Abs(resultVelocity) < Mathf.Abs(velocity)) {
                resultVelocity = velocity;
            }
        }

        return resultVelocity;
    }    

    public void SetHorizontalMove(float move) {
        _hMove = move;
    }

    public void ClearMove() {
        _hMove = 0f;
        _impulse = Vector2.zero;
        _body.velocity = new Vector2(0f, 0f);
    }

    public void ApplyImpulse(Vector2 impulse) {
        _impulse = CombineImpulse(_impulse, impulse);
    }

    /// <summary>
    /// Moves the body toward targetPosition with MovePosition and returns where it will end up.
    /// With checkCollisions, a wall box cast 0.01 smaller than the collider stops it 0.01 short of
    /// the first hit. The move, converted to a per-second velocity over fixedDeltaTime, is added to
    /// the animator velocity only when nothing was hit.
    /// </summary>
    public Vector2 KinematicMove(Vector2 targetPosition, bool checkCollisions) {
        Vector2         currentPosition = transform.position;
        Vector2         deltaMove = targetPosition - currentPosition;

        if (checkCollisions) {
            float       distance = deltaMove.magnitude;
            deltaMove.Normalize();

            Collision?  col = BoxCastClosest(Layers.Wall, Layers.WallTags, currentPosition, deltaMove, distance, new Vector2(extents.x * 2f - 0.01f, extents.y * 2f - 0.01f), false);
            if (col.HasValue) {
                distance = col.Value.distance - 0.01f;
            }

            deltaMove *= distance;

            if (col == null) {
                _animationVelocity += deltaMove / Time.fixedDeltaTime;
            }
        } else {
            _animationVelocity += deltaMove / Time.fixedDeltaTime;
        }

        Vector2 finalPosition = currentPosition + deltaMove;

        _body.MovePosition(finalPosition);

        return finalPosition;
    }

    public void TakeDoor(Collider2D door) {
        IDoor       tpdoor = door.GetComponent<IDoor>();

        // Motion is cleared before relocating so no velocity or impulse carries through the door;
        // the destination is then lowered by the collider's half height less 0.001.
        ClearMove();

        Vector2     dest = tpdoor.GetDestination();

        dest.y -= extents.y - 0.001f;
        transform.position = dest;
    }

    // PRECONDITION: position MUST be at x of a block edge and MUST be no more than 0.5 unit below floor level!
    public void DetectLadders(Vector2 position, out Collider2D ladderBehind, out Collider2D ladderBelow, out Collider2D doorBehind, out bool wallBehind, out bool wallBelow, out bool wallAbove) {
        // Samples a column half a unit wide and 4.2 units tall centred on the tile at start, and
        // classifies each hit by its object's origin. Ladders with an origin below start.y - 2 are
        // below and those below start.y + 2 are behind; walls are split below, above or behind the
        // same way. When several hits fit one output, the last one enumerated wins.
        ladderBehind = null;
        ladderBelow = null;
        doorBehind = null;
        wallBehind = false;
        wallBelow = false;
        wallAbove = false;

        // Try start position from our node
        Vector2     start = new Vector2(Mathf.Floor(position.x) + 0.5f, Mathf.Floor(position.y) + 2f); 

        // Actual detection
        Enumerator  ladderOverlaps = AreaOverlap(Layers.Terrain | Layers.Body, Layers.LadderAndDoorCheckTags, start + new Vector2(-0.25f, -2.1f), start + new Vector2(0.25f, 2.1f));

        // E.g. position (3.7, 5.2) gives start (3.5, 7) and an area from (3.25, 4.9) to (3.75,
        // 9.1). A ladder with origin y 4.95 is below, one at y 6 is behind, and a door counts only
        // strictly between y 5 and 9.
        while (ladderOverlaps.MoveNext()) {
            Collider2D  col = ladderOverlaps.Current.collider;
            Vector2     origin = ladderOverlaps.Current.gameObject.transform.position;

            if (ladderOverlaps.Current.gameObject.CompareTag("Ladder")) {
                if (origin.y < start.y - 2f) {
                    ladderBelow = col;
                } else if (origin.y < start.y + 2f) {
                    ladderBehind = col;
                }
            } else if (ladderOverlaps.Current.gameObject.CompareTag("Door") && origin.y < start.y + 2f && origin.y > start.y - 2f) {
                doorBehind = col;
            } else if (Layers.IsTag(ladderOverlaps.Current.gameObject, Layers.WallTags)) {
                if (origin.y < start.y - 2f) {
                    wallBelow = true;
                } else if (origin.y > start.y + 2f) {
                    wallAbove = true;
                } else {
                    wallBehind = true;
                }
            }
        }
    }
    public void DetectLadders(Vector2 position) {
        bool    wallAbove, wallBehind;

        // Only the ladder, door and wall-below results are kept in fields; wall above and wall
        // behind are dropped.
        DetectLadders(position, out _ladderBehind, out _ladderBelow, out _doorBehind, out wallBehind, out _wallBelow, out wallAbove);
    }

    /// <summary>
    /// Casts a box as wide as the collider and 0.01 tall from 0.01 above position down to extents.y
    /// + 0.01 below it. Any hit off the Stepable layer sets touchingGround, but only Floor or Block
    /// tags set onGround; a stepable with one of those tags counts as ground and is not recorded.
    /// Returns how many stepables were written, at most the buffer length.
    /// </summary>
    public int DetectGround(Vector2 position, out bool touchingGround, out bool onGround, GameObject[] stepables = null) {
        touchingGround = false;
        onGround = false;

        int         nbStepable = 0;
        Enumerator  floorOverlaps = BoxCastAll(Layers.Ground | Layers.Stepable, null, new Vector2(position.x, position.y + 0.01f), Vector2.down, extents.y + 0.02f, new Vector2(extents.x * 2f, 0.01f), false);

        while (floorOverlaps.MoveNext()) {
            Collider2D       col = floorOverlaps.Current.collider;

            if ((1 << col.gameObject.layer) != Layers.Stepable) {
                touchingGround = true;
            }

            if (col.CompareTag("Floor") || col.CompareTag("Block")) {
                onGround = true;
            } else if (stepables != null && (1 << col.gameObject.layer) == Layers.Stepable && nbStepable < stepables.Length) {
                stepables[nbStepable] = col.gameObject;
                ++nbStepable;
            }
        }

        return nbStepable;
    }
    public void DetectGround(Vector2 position) {
        DetectGround(position, out _isTouchingGround, out _isOnGround, null);
    }

    public bool IsFacingPit() {
        // Casts a 0.1-radius circle 0.2 down from the leading edge, starting extents.y - 0.1 below
        // position; no Ground hit means a drop ahead.
        Vector2     extents = _collider.bounds.extents;
        Vector2     origin = position;

        origin.x += direction ? extents.x : -extents.x;
        origin.y -= extents.y - 0.1f;

        return !Collisions.CircleCastClosest(Layers.Ground, null, origin, Vector2.down, 0.2f, 0.1f, false).HasValue;
    }

    public bool IsFacingWall() {
        Vector2     extents = _collider.bounds.extents;

        // Casts a 0.1-radius circle from position toward the facing side, reaching 0.1 past the
        // collider's half width.
        return Collisions.CircleCastClosest(Layers.Wall, null, position, direction ? Vector2.right : Vector2.left, extents.x + 0.1f, 0.1f, false).HasValue;
    }

    public bool HasLadderBellow(float tolerance = 0f) {
        // A tolerance of 0 skips the centering test; with tolerance 0.2, a ladder at x 4.5 and the
        // character at x 4.6 passes, since 0.1 < 0.2.
        return _ladderBelow != null
               && (tolerance == 0f || Mathf.Abs(_ladderBelow.transform.position.x - transform.position.x) < tolerance); // Ensure centered above ladder
    }
    public bool HasLadderBehind(float tolerance = 0f) {
        return _ladderBehind != null
               && (tolerance == 0f || Mathf.Abs(_ladderBehind.transform.position.x - transform.position.x) < tolerance); // Ensure centered above ladder
    }
    public bool HasDoorBehind(float tolerance = 0f) {
        return _doorBehind != null
               && (tolerance == 0f || Mathf.Abs(_doorBehind.transform.position.x - transform.position.x) < tolerance); // Ensure centered above door
    }

    public GameObject GetClosestPlayer() {
        GameObject          closest = null;
        GameManager.PlayerEnumerator checkpointsIt = GameManager.instance.GetPlayers();

        while (checkpointsIt.MoveNext()) {
            // Keeps the nearest active avatar by squared distance. Null or inactive avatars are
            // skipped, ties keep the earlier one, and null is returned when none qualify.
            if (checkpointsIt.Current.avatarGameObject != null && checkpointsIt.Current.avatarGameObject.activeInHierarchy && (closest == null || (transform.position - closest.transform.position).sqrMagnitude > (transform.position - checkpointsIt.Current.avatarGameObject.transform.position).sqrMagnitude)) {
                closest = checkpointsIt.Current.avatarGameObject;
            }
        }

        return closest;
    }

    public bool GetDirectionToward(GameObject other) {
        return other.transform.position.x > transform.position.x;
    }

    public bool IsBelow(Vector2 pos) {
        // True when pos lies more than 2 units under the character: character y 10 and pos y 7.5
        // give 9.5 < 10.
        return pos.y + 2f < transform.position.y;
    }

    public bool IsBelow(GameObject other) {
        return IsBelow(other.transform.position);
    }

    public bool IsAbove(Vector2 pos) {
        return pos.y - 2f > transform.position.y;
    }

    public bool IsAbove(GameObject other) {
        return IsAbove(other.transform.position);
    }

    public void NotifyEnteringMud() {
        ++_mudCount;
    }

    public void NotifyLeavingMud() {
        --_mudCount;
    }

    public void NotifyEnteringIce() {
        ++_iceCount;
    }

    public void NotifyLeavingIce() {
        --_iceCount;
    }

    public void OnLadderDisable(GameObject ladder) {
        if (_ladder && _ladder.gameObject == ladder) {
            _ladder = null;
        }
    }

    public void GrabbLadder(Collider2D ladder) {
        _ladder = ladder;
        // Holding a ladder makes the body kinematic, so FixedUpdate clears motion instead of
        // applying velocity.
        _body.isKinematic = true;
    }

    public void ReleaseLadder() {
        _ladder = null;
        _body.isKinematic = false;
        // Grounded state is restored from the last touch result, so any non-stepable ground
        // contact counts as standing until the next DetectGround.
        _isOnGround = _isTouchingGround;
    }

    public void OnDeath() {
        ClearMove();
    }

    /*
     * Engine overrides
     */
    protected override void Awake() {
        base.Awake();

        // Both hold up to ten stepables; the array size caps how many DetectGround can report.
        _newStepables = new GameObject[10];
        _stepables = new List<GameObject>(10);

        _collider = GetComponent<Collider2D>();
        _body = GetComponent<Rigidbody2D>();

        _pivot = GetChild("Pivot");
    }

    protected override void OnEnable() {
        base.OnEnable();

        // Horiz Flip
        if (Mathf.Approximately(Mathf.Abs(transform.rotation.y), 1f)) {
            // A root rotation whose y component is about ±1 is a half-turn about Y; it is reset
            // and re-expressed through direction as a left-facing pivot.
            transform.localRotation = Quaternion.identity;
            direction = false;
        } else {
            direction = true;
        }
    }

    protected override void OnStart() {
        base.OnStart();

        // All ground flags start true until the first fixed step's detection overwrites them.
        _body.isKinematic = false;
        _gravityEnabled = true;
        _isTouchingGround = true;
        _isOnGround = true;
        _wasOnGround = true;
        _mudCount = 0;
        _iceCount = 0;

        ClearMove();

        // Animator setup
        if (_animator != null) {
            _animator.SetFloat("XVelocity", 0f);
            _animator.SetFloat("YVelocity", 0f);
            _animator.SetBool("OnLadder", false);
            _animator.SetBool("OnGround", true);
        }
    }

    protected override void OnDisable() {
        base.OnDisable();

        // Every tracked stepable gets OnStepExit with this character, but this character's own
        // listeners are not told. The list is then emptied, so re-enabling starts with no
        // contacts.
        if (_stepables != null) {
            // Steps notification
            for (int i = 0, count = _stepables.Count; i < count; ++i) {
                if (_stepables[i] != null) {
                    GameObject  listenerObject = ExecuteEvents.GetEventHandler<IStepListener>(_stepables[i]);

                    if (listenerObject != null) {
                        listenerObject.GetComponents<IStepListener>(_stepListeners);

                        for (int j = 0; j < _stepListeners.Count; ++j) {
                            _stepListeners[j].OnStepExit(gameObject);
                        }

                        _stepListeners.Clear();
                    }
                }
            }

            _stepables.Clear();
        }
    }

    protected override void Update() {
        base.Update();

        // Animator setup
        if (_animator != null) {
            // Grounded only while not moving upward, so rising off the ground already reads as
            // airborne.
            _animator.SetBool("OnGround", _isOnGround && (velocity.y < 0f || Mathf.Approximately(velocity.y, 0f)));
            _animator.SetBool("OnLadder", isOnLadder);
            if (!_body.isKinematic) {
                // The larger of real and intended speed is used, so input pressed against a wall
                // still animates motion.
                _animator.SetFloat("XVelocity", Mathf.Max(Mathf.Abs(_body.velocity.x), Mathf.Abs(_animationVelocity.x)));
                _animator.SetFloat("YVelocity", _body.velocity.y);
            } else {
                _animator.SetFloat("XVelocity", Mathf.Abs(_animationVelocity.x));
                _animator.SetFloat("YVelocity", _animationVelocity.y);
            }
        }
    }

    protected override void FixedUpdate() {
        DetectLadders(transform.position);

        // Captured before ground detection overwrites the flags, so it holds the previous step's
        // state; holding a ladder also counts.
        _wasOnGround = isOnGround || isOnLadder;
        
        if (!isFlying) {
            _nbNewStepable = DetectGround(transform.position, out _isTouchingGround, out _isOnGround, _newStepables);
        } else {
            // Flying reports no ground and no stepables, which makes the loop below send exits for
            // every tracked stepable.
            _isTouchingGround = false;
            _isOnGround = false;
            _nbNewStepable = 0;
        }

        // Steps handling
        for (int i = 0; i < _stepables.Count; ) {
            // Only the filled part of the buffer is searched. A stepable no longer underfoot is
            // told OnStepExit with this character, this character's own listeners get OnStepExit
            // with the stepable, and it is removed. i advances only when nothing was removed.
            if (System.Array.IndexOf<GameObject>(_newStepables, _stepables[i], 0, _nbNewStepable) < 0) {
                GameObject  listenerObject = ExecuteEvents.GetEventHandler<IStepListener>(_stepables[i]);

                if (listenerObject != null) {
                    listenerObject.GetComponents<IStepListener>(_stepListeners);

                    for (int j = 0; j < _stepListeners.Count; ++j) {
                        _stepListeners[j].OnStepExit(gameObject);
                    }

                    _stepListeners.Clear();
                }

                GetComponents<IStepListener>(_stepListeners);

                for (int j = 0; j < _stepListeners.Count; ++j) {
                    _stepListeners[j].OnStepExit(_stepables[i]);
                }

                _stepListeners.Clear();

                _stepables.RemoveAt(i);
            } else {
                ++i;
            }
        }

        // New contacts not yet tracked get the mirrored OnStepEnter pair and are appended; a
        // stepable reported twice is appended once because the second pass finds it.
        for (int i = 0; i < _nbNewStepable; ++i) {
            bool    found = false;

            for (int j = 0; j < _stepables.Count; ++j) {
                if (_stepables[j] == _newStepables[i]) {
                    found = true;
                    break;
                }
            }

            if (!found) {
                GameObject  listenerObject = ExecuteEvents.GetEventHandler<IStepListener>(_newStepables[i]);

                if (listenerObject != null) {
                    listenerObject.GetComponents<IStepListener>(_stepListeners);

                    for (int j = 0; j < _stepListeners.Count; ++j) {
                        _stepListeners[j].OnStepEnter(gameObject);
                    }

                    _stepListeners.Clear();
                }

                GetComponents<IStepListener>(_stepListeners);

                for (int j = 0; j < _stepListeners.Count; ++j) {
                    _stepListeners[j].OnStepEnter(_newStepables[i]);
                }

                _stepListeners.Clear();

                _stepables.Add(_newStepables[i]);
            }

            _newStepables[i] = null;
        }
        _nbNewStepable = 0;

        for (int i = 0, count = _stepables.Count; i < count; ++i) {
            // OnStepStay goes only to the stepable's side, every step, including the step a
            // contact began.
            if (_stepables[i] != null) {
                GameObject  listenerObject = ExecuteEvents.GetEventHandler<IStepListener>(_stepables[i]);

                if (listenerObject != null) {
                    listenerObject.GetComponents<IStepListener>(_stepListeners);

                    for (int j = 0; j < _stepListeners.Count; ++j) {
                        _stepListeners[j].OnStepStay(gameObject);
                    }

                    _stepListeners.Clear();
                }
            }
        }

        // Reset movement velocities before OnFixedUpdate
        _animationVelocity = Vector2.zero;

        // Animation velocity was zeroed just before this call, so any KinematicMove made during it
        // accumulates from nothing.
        base.FixedUpdate();

        // Apply static movements if not kinematic
        if (!_body.isKinematic) {
            float       nominalVelocity;
            float       acceleration;
            float       deceleration;

            if (_isOnGround) {
                nominalVelocity = groundNominalVelocity;
                acceleration = groundAcceleration;
                deceleration = groundDeceleration;
            } else {
                nominalVelocity = airNominalVelocity;
                acceleration = airAcceleration;
                deceleration = airDeceleration;
            }

            // Rates are per second; e.g. groundAcceleration 20 with fixedDeltaTime 0.02 changes
            // velocity by 0.4 per step.
            acceleration *= Time.fixedDeltaTime;
            deceleration *= Time.fixedDeltaTime;

            Vector2     initialVelocity = _body.velocity;
            Vector2     newVelocity = initialVelocity;

            // Overwrites any x gathered by KinematicMove with the input speed _hMove *
            // nominalVelocity, independent of facing.
            _animationVelocity.x = _hMove * nominalVelocity;
            newVelocity.x = ComputeHorizontalVelocity(nominalVelocity, acceleration, deceleration);

            if (_gravityEnabled) {
                // Fall speed grows per step and is clamped: fallAcceleration 30, fixedDeltaTime
                // 0.02 and y -9.8 give -10.4, held at -10 when fallVelocityLimit is 10.
                newVelocity.y = Mathf.Max(newVelocity.y - fallAcceleration * Time.fixedDeltaTime, -fallVelocityLimit);
            }

            // Combine that imposed by impulse
            newVelocity = CombineImpulse(newVelocity, _impulse);

            // The impulse is merged after gravity, so an upward impulse overrides falling on that
            // axis.
            _body.velocity = newVelocity;
        } else {
            // While kinematic, input, impulse and body velocity are cleared every step, so nothing
            // queued carries into the release.
            ClearMove();
        }

        // Impulses last a single step; ApplyImpulse must be called again to keep pushing.
        _impulse = Vector2.zero;
    }
}
