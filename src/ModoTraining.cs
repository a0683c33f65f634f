/// <summary>
/// Static class that declares no members, so it holds no state.
/// </summary>
public static class ModoTraining
{
}
