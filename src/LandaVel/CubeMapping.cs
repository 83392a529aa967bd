/*
 * Stores a cube mapping type and raises a plain change notification, not a major one, whenever the
 * type actually changes.
 */
using UnityEngine;
namespace LandaVel {
[System.Serializable]
public class CubeMapping : ChangeNotifier
{	[SerializeField]
	public enum EType
	{	None,
		WrapAroundCube
	}
	[SerializeField]
	EType _Type;
	public EType Type
	{	get{return _Type;}
		set
		{	if (_Type != value)
			{	_Type = value;
				Changed();
			}
		}
	}
}
}
