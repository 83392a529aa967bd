/// Settings shared across the game's scripts.
public static class SharedSettings
{
	/// Animation layers by role; above the base layer (0), so they play over movement.
	public enum AnimationLayer { HitReaction = 1, Status }
}
