// The host's part: what Level1 and the prefabs it instantiates hold beside the build phase, the waves and the weapons:
// the beacon over the foundation with its clips and HUD marker, the flash that plays once when the level is up, the
// particles streaming along each path, the gatling's firing sound, the cannon's round slots and its shell's whistle,
// the ground creeps' random skins and the elements loaded late under the game manager.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	/// An entry of an AnimationManager's lists, as the serializer makes it: the clip of that name, lasting durationMultiplier times its length.
	static AnimationWrapper.AnimationStateWrapper Anim(GameObject go, string clip, float durationMultiplier)
	{
		AnimationWrapper.AnimationStateWrapper a = (AnimationWrapper.AnimationStateWrapper)RuntimeHelpers.GetUninitializedObject(typeof(AnimationWrapper.AnimationStateWrapper));
		a.Clip = go.animation.GetClip(clip);
		a._DurationMultiplier = durationMultiplier;
		return a;
	}

	static void Level1Effects(GameManager gm)
	{
		// The beacon rises, flashes at half speed, then idles; it stands twice its clips' scale, faces the camera and has a
		// marker on the HUD.
		GameObject beacon = Make("Beacon", null, typeof(AnimationManager), typeof(PostAnimateModifier), typeof(OrientationModifier));
		beacon.transform.position = new Vector3(0, 4, 0);
		Clips(beacon, "BeaconRise", "BeaconFlash", "BeaconIdle");
		beacon.animation.GetClip("BeaconIdle").wrapMode = WrapMode.Loop;
		AnimationManager manager = beacon.GetComponent<AnimationManager>();
		manager.PlayInSequence = true;
		manager.PlayImmediately = new[] { Anim(beacon, "BeaconRise", 1), Anim(beacon, "BeaconFlash", 2) };
		manager.DefaultAnimationName = "BeaconIdle";
		PostAnimateModifier post = beacon.GetComponent<PostAnimateModifier>();
		post.UseInitialValuesAsDefault = true;
		post.UniformScale = 2;
		Make("BeaconMarker", beacon.transform, typeof(RepositionForNewCamera));

		// The flash holds for a second, plays once at double speed and is gone.
		GameObject flash = Make("LevelStartFlash", null, typeof(AnimationManager));
		Clips(flash, "Flash");
		AnimationManager once = flash.GetComponent<AnimationManager>();
		once.PlayImmediately = new[] { Anim(flash, "Flash", 0.5f) };
		once.PauseTime = 1;
		once.DestroyGOWhenAnimsComplete = true;

		// Each path's unit particles; the wave manager sets their count, speed and colour per spawner.
		foreach (Path path in Object.FindObjectsOfType(typeof(Path)).Cast<Path>())
		{
			GameObject stream = Make("UnitParticle", path.transform, typeof(ParticleEmitter), typeof(ParticleRenderer), typeof(PathParticleSpawner), typeof(OptionsUnityShouldExposeButDoesNot));
			stream.particleEmitter.emit = false;
			stream.renderer.sharedMaterial = Mat("UnitParticle");
			PathParticleSpawner spawner = stream.GetComponent<PathParticleSpawner>();
			spawner.PathToSpawnFrom = path;
			spawner.EmitterToSpawnTo = stream.particleEmitter;
			stream.GetComponent<OptionsUnityShouldExposeButDoesNot>().RenderQueueOffset = 1;
		}

		// The gatling spins up, sounds while it fires and spins down.
		RapidFireGun gatling = Object.FindObjectsOfTypeIncludingAssets(typeof(RapidFireGun)).Cast<RapidFireGun>().First();
		gatling.AudioWeaponFiring = new InternalAudioEmitter
		{
			BeginClip = Clip("GatlingSpinUp", 0.2f), PrimaryClips = new List<AudioClip> { Clip("GatlingFire", 0.5f) }, EndClip = Clip("GatlingSpinDown", 0.4f),
			PlayMode = InternalAudioEmitter.EPlayMode.BeginLoopEnd,
		};

		// The cannon shows its rounds left this cycle as slots over the gun; its shell whistles in flight.
		ProjectileLauncherWeapon cannon = Object.FindObjectsOfTypeIncludingAssets(typeof(ProjectileLauncherWeapon)).Cast<ProjectileLauncherWeapon>().First();
		GameObject slots = Prefab("AmmoSlots", typeof(ParticleItemCountDisplay));
		ParticleItemCountDisplay display = slots.GetComponent<ParticleItemCountDisplay>();
		display._Size = 2;
		display.ItemSlotFilledEmitter = Make("AmmoSlotsFilled", slots.transform, typeof(ParticleEmitter)).particleEmitter;
		display.ItemSlotEmptyEmitter = Make("AmmoSlotsEmpty", slots.transform, typeof(ParticleEmitter)).particleEmitter;
		display.ItemSlotFilledEmitter.emit = display.ItemSlotEmptyEmitter.emit = false;
		cannon.ProjectilesAvailableThisCycleDisplay.ParticleItemCountOriginal = display;
		cannon.ProjectileToFire.Audio = new InternalAudioEmitter { PrimaryClips = new List<AudioClip> { Clip("ShellWhistle", 1) }, PlayMode = InternalAudioEmitter.EPlayMode.BeginLoopEnd };

		// Each ground creep wears one of two skins.
		foreach (Creep creep in Object.FindObjectsOfTypeIncludingAssets(typeof(Creep)).Cast<Creep>().Where(c => c.Type == EUnitType.Ground))
		{
			InitialRandomizer skins = creep.gameObject.AddComponent<InitialRandomizer>();
			skins.MaterialToReplace.MaterialToReplace = creep.renderer.sharedMaterial;
			skins.MaterialToReplace.MaterialsToReplaceWith = new[] { LitMat(creep.name + "Rust"), LitMat(creep.name + "Moss") };
		}

		// The game manager's late-loaded elements: the level's banner under its anchor, ten frames in.
		GameObject late = Make("LateLoadedPersistentElements", gm.transform, typeof(AutoInstantiateToAnchor));
		Make("BannerAnchor", late.transform).transform.localPosition = new Vector3(0, 6, 8);
		AutoInstantiateToAnchor auto = late.GetComponent<AutoInstantiateToAnchor>();
		auto.DescendantToAttachTo = "BannerAnchor";
		auto.ObjectToInstantiate = Prefab("LevelBanner");
		auto.DelayBeforeSceneInstantiate = 10;
		gm.LateLoadedPersistentElements = auto;
	}
}
