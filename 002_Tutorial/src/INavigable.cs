/// <summary>
/// A navigable item that checks reachability and then handles navigation to and from it.
/// </summary>
public interface INavigable
{
    bool CanNavigateTo();
    void NavigateTo();
    void NavigateFrom();
}
