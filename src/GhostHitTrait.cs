/*
 * Makes an enemy vanish and reappear elsewhere instead of taking damage. A player-side hit while
 * CuicuiPower.instance.id is negative, or activation of that power, sends the actor into
 * DisappearState. The ghost then fades out, waits in HiddenState, picks a spot inside the
 * play-mode appear area that stays clear of every active player, and fades back in through
 * AppearState. After that it returns to actor.returnState. The spot comes from msSpawnRects, a
 * static list shared by all instances that MakeSpawnRects rebuilds right before it is read. The
 * damage zone and collider are off from the start of the fade-out until AppearState exits.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostHitTrait : PeldariaBehaviour, IHurtable, ICuicuiPowerVictim
{
    /// <summary>
    /// Half-width of the square kept clear around each active player: with 3 the square is 6 by 6
    /// and centred on the avatar position.
    /// </summary>
    private const float playerMargin = 3f;

    public ActorLight2DSource light;
    public float appearTime;
    public float disappearTime;
    public float hiddenTime;
    public Vector2 appearAreaCoopMin;
    public Vector2 appearAreaCoopMax;
    public Vector2 appearAreaVersusMin;
    public Vector2 appearAreaVersusMax;

    /// <summary>
    /// Shared by every ghost and cleared on each MakeSpawnRects call, so its contents are only
    /// meaningful right after that call.
    /// </summary>
    private static List<Rect> msSpawnRects = new List<Rect>(64);

    private Actor actor;
    private GameObject damageZone;
    private Collider2D collider;
    private DisappearState _disappearState;
    private AppearState _appearState;
    private HiddenState _hiddenState;
    /// <summary>
    /// Successful hits counted since the last OnEnable; read only by the achievement check in
    /// OnHurt.
    /// </summary>
    private int _nbHit;

    /// <summary>
    /// Any play mode other than COOP falls back to the versus bounds.
    /// </summary>
    private Vector2 appearAreaMin { get { return GameManager.instance.playMode == PlayMode.COOP ? appearAreaCoopMin : appearAreaVersusMin; } }
    private Vector2 appearAreaMax { get { return GameManager.instance.playMode == PlayMode.COOP ? appearAreaCoopMax : appearAreaVersusMax; } }

    /// <summary>
    /// Tests the msSpawnRects entry at index i against the square around each player, skipping
    /// players whose avatar is missing or inactive in the hierarchy. Unity's Rect.Overlaps compares
    /// strictly, so a rect that only shares an edge with a player square counts as clear.
    /// </summary>
    private bool ContainsPlayer(int i)
    {
        GameManager.PlayerEnumerator players = GameManager.instance.GetPlayers();
        while (players.MoveNext())
        {
            if (players.Current.avatarGameObject == null || !players.Current.avatarGameObject.activeInHierarchy)
            {
                continue;
            }
            Vector2 spawnPosition = players.Current.avatarComponent.position;
            Rect playerRect = Rect.MinMaxRect(
                spawnPosition.x - playerMargin, spawnPosition.y - playerMargin,
                spawnPosition.x + playerMargin, spawnPosition.y + playerMargin);
            if (msSpawnRects[i].Overlaps(playerRect))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Cuts the appear area into rects that avoid every player square: one pass splits along x, a
    /// second along y, then pieces still overlapping a player are dropped. Example: area
    /// (0,0)-(20,10), one player at (5,5), so the square is (2,2)-(8,8). The x pass adds
    /// (0,0)-(2,10) and (8,0)-(20,10) and clips the original to (2,0)-(8,10). The y pass adds
    /// (2,0)-(8,2) and (2,8)-(8,10) and clips the middle to (2,2)-(8,8). The final sweep removes
    /// that middle, leaving four rects.
    /// </summary>
    private void MakeSpawnRects()
    {
        msSpawnRects.Clear();
        msSpawnRects.Add(Rect.MinMaxRect(appearAreaMin.x, appearAreaMin.y, appearAreaMax.x, appearAreaMax.y));

        GameManager.PlayerEnumerator players = GameManager.instance.GetPlayers();
        while (players.MoveNext())
        {
            if (players.Current.avatarGameObject == null || !players.Current.avatarGameObject.activeInHierarchy)
            {
                continue;
            }

            Vector2 spawnPosition = players.Current.avatarComponent.position;
            Rect playerRect = Rect.MinMaxRect(
                                  spawnPosition.x - playerMargin, spawnPosition.y - playerMargin,
                                  spawnPosition.x + playerMargin, spawnPosition.y + playerMargin);

            // count is captured before the loop, so pieces added for this player are not revisited
            // in the same pass, though later players still test them.
            for (int i = 0, count = msSpawnRects.Count; i < count; ++i)
            {
                if (!msSpawnRects[i].Overlaps(playerRect))
                {
                    continue;
                }
                if (msSpawnRects[i].xMin < spawnPosition.x - playerMargin)
                {
                    msSpawnRects.Add(
                        Rect.MinMaxRect(
                            msSpawnRects[i].xMin,
                            msSpawnRects[i].yMin,
                            spawnPosition.x - playerMargin,
                            msSpawnRects[i].yMax));
                }

                if (msSpawnRects[i].xMax > spawnPosition.x + playerMargin)
                {
                    msSpawnRects.Add(
                        Rect.MinMaxRect(
                            spawnPosition.x + playerMargin,
                            msSpawnRects[i].yMin,
                            msSpawnRects[i].xMax,
                            msSpawnRects[i].yMax));
                }
                // Rect is a struct, so the indexer yields a copy that must be written back; the
                // clip comes after the adds because they read the unclipped bounds.
                Rect rect = msSpawnRects[i];
                rect.xMin = Mathf.Max(msSpawnRects[i].xMin, spawnPosition.x - playerMargin);
                rect.xMax = Mathf.Min(msSpawnRects[i].xMax, spawnPosition.x + playerMargin);
                msSpawnRects[i] = rect;
            }
        }

        // The y pass walks every piece, including the x-pass side pieces; those only touch the
        // player square, and Overlaps skips them.
        players = GameManager.instance.GetPlayers();
        while (players.MoveNext())
        {
            if (players.Current.avatarGameObject == null || !players.Current.avatarGameObject.activeInHierarchy)
            {
                continue;
            }

            Vector2 spawnPosition = players.Current.avatarComponent.position;
            Rect playerRect = Rect.MinMaxRect(
                                  spawnPosition.x - playerMargin, spawnPosition.y - playerMargin,
                                  spawnPosition.x + playerMargin, spawnPosition.y + playerMargin);

            for (int i = 0, count = msSpawnRects.Count; i < count; ++i)
            {
                if (!msSpawnRects[i].Overlaps(playerRect))
                {
                    continue;
                }

                if (msSpawnRects[i].yMin < spawnPosition.y - playerMargin)
                {
                    msSpawnRects.Add(Rect.MinMaxRect(msSpawnRects[i].xMin, msSpawnRects[i].yMin, msSpawnRects[i].xMax, spawnPosition.y - playerMargin));
                }

                if (msSpawnRects[i].yMax > spawnPosition.y + playerMargin)
                {
                    msSpawnRects.Add(Rect.MinMaxRect(msSpawnRects[i].xMin, spawnPosition.y + playerMargin, msSpawnRects[i].xMax, msSpawnRects[i].yMax));
                }

                Rect rect = msSpawnRects[i];
                rect.yMin = Mathf.Max(msSpawnRects[i].yMin, spawnPosition.y - playerMargin);
                rect.yMax = Mathf.Min(msSpawnRects[i].yMax, spawnPosition.y + playerMargin);
                msSpawnRects[i] = rect;
            }
        }

        // j advances only when nothing is removed, because RemoveAt shifts the next rect into slot
        // j.
        int j = 0;
        while (j < msSpawnRects.Count)
        {
            if (ContainsPlayer(j))
            {
                msSpawnRects.RemoveAt(j);
            }
            else
            {
                ++j;
            }
        }
    }

    /// <summary>
    /// The three states are built once and reused; each keeps a back-reference to this component to
    /// reach its timings, light and colliders.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _disappearState = new DisappearState(this);
        _appearState = new AppearState(this);
        _hiddenState = new HiddenState(this);

        actor = GetComponent<Actor>();
        collider = GetComponent<Collider2D>();
        damageZone = GetChild("DamageZone");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Re-enabling the object restarts the hit count used by the achievement.
        _nbHit = 0;
    }

    public virtual AttackResult OnHurt(AttackType type, GameObject attacker)
    {
        if (actor.isDead)
        {
            return AttackResult.NOT_TARGETABLE;
        }
        switch (type)
        {
            case AttackType.POWER_UP_MISSILE:
            case AttackType.POWER_UP_MINE:
            case AttackType.POWER_UP_BOMB:
            case AttackType.KUKU_POWER:
            case AttackType.JACK_POWER:
            case AttackType.PLAYER:
                // While CuicuiPower.instance.id is zero or more, player-side hits are reported
                // NOT_TARGETABLE and the ghost stays put.
                if (CuicuiPower.instance.id < 0)
                {
                    ++_nbHit;
                    // The equality test fires only on exactly the tenth counted hit since
                    // OnEnable, and only in COOP.
                    if (_nbHit == 10 && GameManager.instance.playMode == PlayMode.COOP)
                    {
                        Achievement.Unlock("ACH_GHOSTH");
                    }
                    actor.currentState = _disappearState;
                    return AttackResult.STUNNED;
                }
                return AttackResult.NOT_TARGETABLE;

            default:
                return AttackResult.NOT_TARGETABLE;
        }
    }

    public bool OnCuicuiPowerActivate()
    {
        // A ghost that is already disappearing, hidden or appearing keeps its current timeline
        // instead of restarting it; the method returns false on every path.
        if (!actor.isDead && actor.currentState != _disappearState && actor.currentState != _hiddenState && actor.currentState != _appearState)
        {
            actor.currentState = _disappearState;
        }
        return false;
    }

    private class DisappearState : StateMachine.State
    {
        private GhostHitTrait self;
        private float _endTime;

        public DisappearState(GhostHitTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.actor.SetAnimatorNextState("Disappear");
            self.damageZone.SetActive(false);
            self.collider.enabled = false;
            // Step checks the end time before dividing, so a disappearTime of 0 moves on without
            // ever dividing by zero.
            _endTime = Time.fixedTime + self.disappearTime;
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                return self._hiddenState;
            }
            if (self.light != null)
            {
                // The argument rises from 0 to 1 over the fade; with disappearTime 2 and 1.5 s
                // left it is 1 - 1.5/2 = 0.25.
                self.light.LerpDisappear(1.0f - (_endTime - Time.fixedTime) / self.disappearTime);
            }
            return this;
        }
    }

    /// <summary>
    /// The damage zone and collider are restored only in OnExit, so the ghost stays harmless and
    /// unhittable for the whole fade-in.
    /// </summary>
    private class AppearState : StateMachine.State
    {
        private GhostHitTrait self;
        private float _endTime;

        public AppearState(GhostHitTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.actor.SetAnimatorNextState("Appear");
            _endTime = Time.fixedTime + self.appearTime;
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                if (self.light != null)
                {
                    // The radius is restored explicitly because the last lerp step may stop short
                    // of the full value.
                    self.light.radius = self.light.originalRadius;
                }
                return self.actor.returnState;
            }
            if (self.light != null)
            {
                // The argument falls from 1 toward 0, mirroring DisappearState; with appearTime 2
                // and 0.5 s left it is 0.25.
                self.light.LerpDisappear((_endTime - Time.fixedTime) / self.appearTime);
            }
            return this;
        }

        public override void OnExit()
        {
            self.damageZone.SetActive(true);
            self.collider.enabled = true;
        }
    }

    private class HiddenState : StateMachine.State
    {
        private GhostHitTrait self;
        private float _endTime;

        public HiddenState(GhostHitTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // The light radius is forced to 0 so nothing shows while hidden, whatever the last
            // fade step left.
            _endTime = Time.fixedTime + self.hiddenTime;
            if (self.light != null)
            {
                self.light.radius = 0.0f;
            }
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                // If the player squares cover the whole area, no rect remains and the state
                // returns itself. Because _endTime is already past, it retries on every later
                // step.
                self.MakeSpawnRects();
                if (msSpawnRects.Count == 0)
                {
                    return this;
                }
                // Random.Range with int bounds excludes the upper bound, so the index is valid.
                // Each rect is equally likely whatever its size.
                int nbRects = Random.Range(0, msSpawnRects.Count);
                self.transform.position = new Vector2(Rand.Float(msSpawnRects[nbRects].xMin, msSpawnRects[nbRects].xMax), Rand.Float(msSpawnRects[nbRects].yMin, msSpawnRects[nbRects].yMax));
                return self._appearState;
            }
            return this;
        }
    }
}
