/*
 * On the first Update in play mode, scans each gathered object's renderer slots and swaps any
 * material matching the target (name prefix plus same shader) for a new instance of a randomly
 * chosen replacement; a flag keeps this to a single pass.
 */
using UnityEngine;
using System;
using LandaVel;

//replaces a given material with one of these materials
[AddComponentMenu("Studio Scripts/Initial Randomizer")]
	public class InitialRandomizer : AdvancedMonoBehavior {
		
		public GameObjectGatherer Gatherer = new GameObjectGatherer();

			public override string	ComponentName { 
				get { return _ComponentName; } 
			}

		public string	_ComponentName;
		
		[Serializable]
		public class Materials {
			public  Material MaterialToReplace;
			public Material[]	MaterialsToReplaceWith;
		}
		
		public Materials MaterialToReplace = new Materials();

		private bool ReplacementPerformed = false;
		
	// Use this for initialization
	void Start () {
		Gatherer.SourceGameObject = gameObject;
	}
	
		protected void Update() {
			// The flag is set before the loop, so the swap runs once even if nothing matches;
			// outside play mode nothing is replaced.
			if (!ReplacementPerformed && Application.isPlaying) {
				ReplacementPerformed = true;
				foreach (GameObject g in Gatherer.GatheredGameObjects) {
					if (g.renderer) {
						for (int i = 0; i < g.renderer.sharedMaterials.Length; i++) {
							Material m = g.renderer.sharedMaterials[i];
							if (m.name.StartsWith(MaterialToReplace.MaterialToReplace.name) && m.shader == MaterialToReplace.MaterialToReplace.shader) {
								if (MaterialToReplace.MaterialsToReplaceWith.Length > 0) {
									// Integer Range excludes its maximum, so with three choices
									// the index is 0, 1 or 2.
									Material mNew = MaterialToReplace.MaterialsToReplaceWith[UnityEngine.Random.Range(0,MaterialToReplace.MaterialsToReplaceWith.Length)];

									if (mNew) {
										mNew = (Material)Component.Instantiate(mNew);
										Material[] materials = g.renderer.sharedMaterials;
										materials[i] = mNew;
										g.renderer.sharedMaterials = materials;
										if (i == 0)
											g.renderer.material = mNew;
									}
								}
							}
						}
					}
				}
			}
		}
	}
