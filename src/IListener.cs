/// <summary>
/// Declares no members, so implementing it requires nothing of a type.
/// </summary>
public interface IListener
{
}
