/// <summary>
/// A puzzle part that other parts switch on once their condition is met, found by its ID.
/// </summary>
public interface IActivateable
{
    void Activate();
    int GetID();
}
