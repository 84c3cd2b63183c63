// From the weakest to the strongest: Attack keeps the strongest answer
public enum AttackResult
{
    NOT_TARGETABLE,
    FAILED,
    STUNNED,
    KILLED
}
