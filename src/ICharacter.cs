/*
 * Physics-facing character contract: read-only contact queries for ground, mud, ice, ladders,
 * doors, walls and stepables, settable ground, air and fall motion parameters, and commands to
 * move, push, take doors, or grab and release ladders.
 */
using System.Collections.ObjectModel;
using UnityEngine;

public interface ICharacter : IActor {
  Vector2 extents { get; }

  Vector2 velocity { get; }

  Collider2D doorBehind { get; }

  Collider2D ladderBehind { get; }

  Collider2D ladderBelow { get; }

  Collider2D ladder { get; }

  bool isOnLadder { get; }

  bool isTouchingGround { get; }

  bool isOnGround { get; }

  bool wasOnGround { get; }

  bool isOnMud { get; }

  bool isOnIce { get; }

  bool hasWallBelow { get; }

  /// <summary>
  /// Exposed as a read-only collection, so callers cannot add or remove stepables through it.
  /// </summary>
  ReadOnlyCollection<GameObject> stepables { get; }

  bool isFlying { get; set; }

  bool isKinematic { get; set; }

  /// <summary>
  /// Facing is stored as a bool, so only two directions can be expressed.
  /// </summary>
  bool direction { get; set; }

  bool isAffectedByGravity { get; set; }

  float groundNominalVelocity { get; set; }

  float groundAcceleration { get; set; }

  float groundDeceleration { get; set; }

  float airNominalVelocity { get; set; }

  float airAcceleration { get; set; }

  float airDeceleration { get; set; }

  float fallAcceleration { get; set; }

  float fallVelocityLimit { get; set; }

  void SetHorizontalMove(float move);

  void ClearMove();

  void ApplyImpulse(Vector2 impulse);

  Vector2 KinematicMove(Vector2 targetPosition, bool checkCollisions);

  void TakeDoor(Collider2D door);

  void GrabbLadder(Collider2D ladder);

  void ReleaseLadder();
}
