// The host's part: prefabs and objects of the Level1 scene: the foundation, structures, commanders and radial menu blades.
using System;
using System.Collections.Generic;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	static GameObject RadialBladePrefab() { return Prefab("RadialMenuBlade"); }

	static ObjectInfo ToolPrefab(string name, string title) { return Prefab(name, typeof(ObjectInfo)).GetComponent<ObjectInfo>(); }

	static Commander CommanderPrefab(string name) { return Prefab(name, typeof(Commander)).GetComponent<Commander>(); }

	static GameObject Foundation(string name, Vector3 position, int sizeX, int sizeY) { return Make(name, null); }
}
