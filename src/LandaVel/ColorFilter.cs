/*
 * Holds a set of channel flags and, for each flagged channel, copies that channel from an original
 * color back over a modified one, so flagged channels discard any change made to them.
 */
using UnityEngine;
namespace LandaVel {
[System.Serializable]
public class ColorFilter
{
	[System.Serializable]
	[System.Flags]
	public enum EDiscard
	{	DiscardNone = 0,
		DiscardRed = 1,
		DiscardGreen = 2,
		DiscardBlue = 4,
		DiscardAlpha = 8,
		DiscardAll = DiscardRed | DiscardGreen | DiscardBlue | DiscardAlpha
	}
	[SerializeField]
	public EDiscard ChannelsToDiscard;
	
	public void Filter(ref Color modifiedColor, Color originalColor)
	{	
		if (ChannelsToDiscard == EDiscard.DiscardNone)
			return;
		// Example: DiscardRed | DiscardAlpha keeps the modified g and b but restores r and a from
		// the original.
		if ((ChannelsToDiscard & EDiscard.DiscardRed) == EDiscard.DiscardRed)
			modifiedColor.r = originalColor.r;
		if ((ChannelsToDiscard & EDiscard.DiscardGreen) == EDiscard.DiscardGreen)
			modifiedColor.g = originalColor.g;
		if ((ChannelsToDiscard & EDiscard.DiscardBlue) == EDiscard.DiscardBlue)
			modifiedColor.b = originalColor.b;
		if ((ChannelsToDiscard & EDiscard.DiscardAlpha) == EDiscard.DiscardAlpha)
			modifiedColor.a = originalColor.a;
	}
	
	public bool IsSet(EDiscard v)
	{	return (this.ChannelsToDiscard & v) == v;
	}
	/// <summary>
	/// Clearing uses XOR, which only removes bits here because the early return lets a false value
	/// through only when every bit of v is already set.
	/// </summary>
	public void Set(EDiscard v, bool value)
	{	if (value == IsSet(v))
			return;
		if (value)
			ChannelsToDiscard |= v;
		else
			ChannelsToDiscard ^= v;
	}
	
	public bool IsActive
	{	get
		{	return !(ChannelsToDiscard == EDiscard.DiscardNone);
		}
	}
	
}
}
