using System.Collections.Generic;
using System.Linq;
using LandaVel;
using UnityEngine;
using Xunit;

/// The rules combat rests on: the damage model, the weapon cycle's timing, the rapid fire gun's bullets, and the
/// gathering and ordering of targets. These run the game's objects in this process, frame by frame.
/// The tests that run frames in this process share the engine's one scene, so they run alone, after the others.
[CollectionDefinition("Frames in process", DisableParallelization = true)]
public class FramesInProcess { }

[Collection("Frames in process")]
public class CombatRuleTests
{
	/// Records the time of every hit a weapon deals to it.
	class HitRecorder : MonoBehaviour, Weapon.IWeaponTarget
	{
		public List<float> Times = new List<float>();
		public void GetHitBy(DamageModelComponent damage, AttackInfo attackInfo) { Times.Add(Time.time); }
		public Vector3 GetPositionInSeconds(float seconds) { return transform.position; }
	}

	static DamageModel Model(float min, float max)
	{
		DamageModel m = new DamageModel();
		foreach (DamageModel.MinMax c in new[] { m.Impact, m.Piercing, m.Uncategorized, m.Stun, m.Temperature })
		{
			c.Minimum = min;
			c.Maximum = max;
		}
		return m;
	}

	/// A weapon on a turret's sentry (one that leaves the firing to the test), built as a prefab, then instantiated as a
	/// scene would hold it, so its serialized fields are in place.
	static T Instance<T>(System.Action<T> setup) where T : Weapon
	{
		Player.BuildingAssets = true;
		GameObject prefab = new GameObject("Turret", typeof(Sentry), typeof(TargetAquire));
		GameObject gun = new GameObject("Gun", typeof(T));
		gun.transform.parent = prefab.transform;
		new GameObject("Bullets", typeof(ParticleEmitter)).transform.parent = gun.transform;
		Player.BuildingAssets = false;
		T weapon = gun.GetComponent<T>();
		weapon.AudioWeaponWarmup = new InternalAudioEmitter();
		weapon.AudioWeaponFiring = new InternalAudioEmitter();
		weapon.AudioWeaponCooldown = new InternalAudioEmitter();
		weapon.AutoPointZToTargetSpeed = 0;
		prefab.GetComponent<Sentry>().Weapons = new Weapon[] { weapon };
		prefab.GetComponent<Sentry>().IsAutomatic = false;
		setup(weapon);
		return ((GameObject)Object.Instantiate(prefab)).GetComponentInChildren<T>();
	}

	[Fact]
	public void DamageAddsEachChannelScaledAndOnlyHealthChannelsCountTowardDeath()
	{
		DamageModel creep = Model(0, 0);
		creep.MaximumCumulativeDamage = 40;
		DamageModel hit = Model(5, 5);
		hit.ReverseTemperature = true;

		creep.AddToThisAsDamage(hit, 2);

		Assert.Equal(10, creep.Impact.Minimum);
		Assert.Equal(10, creep.Piercing.Minimum);
		Assert.Equal(10, creep.Stun.Minimum);
		// Reversed temperature is cold.
		Assert.Equal(-10, creep.Temperature.Minimum);
		// Impact, piercing and uncategorized are health damage; stun and temperature are not.
		Assert.Equal(30, creep.CumulativeDamage);
		Assert.Equal(0.75f, creep.NormalizedMaximumCumulativeDamage);
	}

	[Fact]
	public void OutputIsRandomWithinTheRangeOrTheMinimumWhenThereIsNoRange()
	{
		DamageModel.MinMax range = Model(2, 4).Piercing;
		float[] draws = Enumerable.Range(0, 200).Select(i => range.AsOutput).ToArray();

		Assert.All(draws, d => Assert.InRange(d, 2f, 4f));
		Assert.True(draws.Distinct().Count() > 100);
		Assert.Equal(3, Model(3, 1).Impact.AsOutput);
	}

	[Fact]
	public void ScalingRoundsValuesAboveTwentyAndScalesHealthAndCopiesReadTheirOwnModel()
	{
		DamageModel m = Model(10, 30);
		m.MaximumCumulativeDamage = 40;

		m.ApplyScale(1.5f);

		// 15 stays exact; 45 is above 20 and is rounded to a round step.
		Assert.Equal(15, m.Impact.Minimum);
		Assert.Equal(Global.Beautify(45, 4f), m.Impact.Maximum);
		Assert.Equal(60, m.MaximumCumulativeDamage);

		DamageModel copy = new DamageModel();
		copy.Copy(m);
		copy.DisplayNumbersAsPercentage = true;
		Assert.True(copy.Impact.Model.DisplayNumbersAsPercentage);
		Assert.False(m.Impact.Model.DisplayNumbersAsPercentage);
	}

	[Fact]
	public void WeaponCycleHoldsEachStateForItsTimeAndPlaysTheClipNamedForIt()
	{
		Weapon weapon = Instance<Weapon>(w =>
		{
			w.WarmupTime = 0.25f;
			w.FiringTime = 0.45f;
			w.CooldownTime = 0.35f;
			Player.BuildingAssets = true;
			Animation prefabClips = w.gameObject.AddComponent<Animation>();
			Player.BuildingAssets = false;
			foreach (string state in new[] { "Waiting", "Warmup", "Firing", "PostFireSpinndown", "Cooldown" })
				prefabClips.AddClip(new AnimationClip { name = state, length = 5 }, state);
		});
		// A second gun built from the same turret: its clips are its own, so they neither stop nor speed up the first's.
		Object.Instantiate(weapon.transform.parent.gameObject);
		Animation clips = weapon.animation;
		Player.Frame();
		Assert.Equal(Weapon.EState.Waiting, weapon.State);

		weapon.Fire();
		List<Weapon.EState> states = new List<Weapon.EState>();
		float warmup = 0;
		for (int i = 0; i < 60; i++)
		{
			Player.Frame();
			states.Add(weapon.State);
			Assert.True(clips.IsPlaying(weapon.State.ToString()), weapon.State + " plays no clip of its name");
			if (i > 0 && weapon.State == Weapon.EState.Warmup) Assert.Equal(Time.deltaTime, clips["Warmup"].time - warmup, 4);
			warmup = clips["Warmup"].time;
		}

		// At 30 frames a second: warmup 0.25 s spans 8 frames, firing 0.45 s 14, the spin-down of 0 s none, cooldown
		// 0.35 s 11, then the weapon waits again.
		Assert.Equal(8, states.Count(s => s == Weapon.EState.Warmup));
		Assert.Equal(14, states.Count(s => s == Weapon.EState.Firing));
		Assert.Equal(0, states.Count(s => s == Weapon.EState.PostFireSpinndown));
		Assert.Equal(11, states.Count(s => s == Weapon.EState.Cooldown));
		Assert.Equal(Weapon.EState.Warmup, states[0]);
		Assert.Equal(Weapon.EState.Waiting, states.Last());
	}

	[Fact]
	public void ChargeEffectsTakeTheLatestScaleLetGoOfTheirTimeAndGoWithoutAnActiveClip()
	{
		Player.BuildingAssets = true;
		GameObject prefab = new GameObject("Charging", typeof(Animation));
		prefab.animation.AddClip(new AnimationClip { name = "Normalized", length = 1 }, "Normalized");
		Player.BuildingAssets = false;
		HitRecorder owner = new GameObject("Mortar", typeof(HitRecorder)).GetComponent<HitRecorder>();
		var effect = new InternalAnimatedActivationEffect { EffectPrefab = prefab, Owner = owner };
		var handler = new InternalHeavyweightNormalizedAnimationHandler { EffectPrefab = prefab, Owner = owner };
		effect.Active = handler.Active = true;
		effect.NormalizedTime = new AdvancedFloat();
		handler.NormalizedTime = new AdvancedFloat();
		effect.NormalizedTime = handler.NormalizedTime = null;
		effect.Scale = 2;
		effect.Scale = 3;
		Assert.Equal(new Vector3(3, 3, 3), effect.ActiveEffect.transform.localScale);
		// With no "Active" clip to run back, each effect goes at once.
		effect.Active = handler.Active = false;
		Player.Frame();
		Assert.False(effect.ActiveEffect);
		Assert.False(handler.ActiveEffect);
		Object.DestroyImmediate(owner.gameObject);
	}

	[Fact]
	public void RapidFireBulletsHitAfterTheirFlightTimeSpreadOverTheFiringTime()
	{
		RapidFireGun gun = Instance<RapidFireGun>(g =>
		{
			g.BulletEmitter = g.GetComponentInChildren<ParticleEmitter>();
			g.FiringEmitters = new ParticleEmitter[0];
			g.FiringTime = 1;
			g.ReloadAtStartup = true;
			g.ProjectilesAvailablePerCycle.ValueMax = 10;
		});
		GameObject target = new GameObject("Target", typeof(Target), typeof(HitRecorder));
		target.transform.position = new Vector3(0, 0, 10);
		Player.Frame();

		gun.CurrentTarget = target.GetComponent<Target>();
		float fired = Time.time;
		gun.Fire();
		for (int i = 0; i < 60; i++) Player.Frame();

		// 10 units at 50 units a second: the first bullet lands after 0.2 s, the ten bullets then one every tenth of a
		// second; the spin-down after firing lasts as long as a bullet's flight across the range, so the last ones land
		// before the cooldown drops the target.
		List<float> hits = target.GetComponent<HitRecorder>().Times;
		Assert.Equal(10, hits.Count);
		Assert.InRange(hits[0] - fired, 0.19f, 0.2f + 2 / 30f);
		Assert.InRange(hits.Last() - hits[0], 0.85f, 0.97f);
		Object.DestroyImmediate(target);
		Object.DestroyImmediate(gun.transform.root.gameObject);
	}

	[Fact]
	public void ParticleGunBulletsHitABodyAheadWithoutAHitSpawnerFromAWorldOrLocalSpaceEmitter()
	{
		foreach (bool worldSpace in new[] { true, false })
		{
			ParticlePhysicsProjectileGun gun = Instance<ParticlePhysicsProjectileGun>(g =>
			{
				g.BulletEmitter = g.GetComponentInChildren<ParticleEmitter>();
				Player.BuildingAssets = true;
				g.BulletEmitter.gameObject.AddComponent<RobsParticleAnimator>();
				Player.BuildingAssets = false;
				g.BulletEmitter.useWorldSpace = worldSpace;
				g.FiringEmitters = new ParticleEmitter[0];
				g.BulletAngleVariation = 0;
				g.ProjectilesAvailablePerCycle.ValueMax = 3;
			});
			// Away from the world's origin, so local positions taken for world ones miss.
			gun.transform.root.position = new Vector3(20, 0, 0);
			GameObject body = new GameObject("Body", typeof(Collider), typeof(Rigidbody), typeof(HitRecorder));
			body.rigidbody.isKinematic = true;
			body.transform.position = new Vector3(20, 0, 10);
			Player.Frame();

			gun.Fire();
			for (int i = 0; i < 60; i++) Player.Frame();

			Assert.Equal(3, body.GetComponent<HitRecorder>().Times.Count);
			Object.DestroyImmediate(body);
			Object.DestroyImmediate(gun.transform.root.gameObject);
		}
	}

	[Fact]
	public void ASeekingShellAtItsTopSpeedTurnsEveryStepAndItsBlastHitsABodyOfTwoCollidersOnce()
	{
		Player.BuildingAssets = true;
		GameObject prefab = new GameObject("Shell", typeof(Rigidbody), typeof(WeaponProjectile), typeof(DamageModelComponent));
		prefab.rigidbody.useGravity = false;
		WeaponProjectile p = prefab.GetComponent<WeaponProjectile>();
		p.Audio = new InternalAudioEmitter();
		p.MinimumVelocity = 8;
		p.MaximumVelocity = 15;
		p.Acceleration = 20;
		p.Deceleration = 0;
		p.LaunchVelocityMultiplierOfMaximimum = 1;
		p.BlastRadius = 3;
		p.DetonationObjects = new GameObject[0];
		Player.BuildingAssets = false;
		WeaponProjectile shell = ((GameObject)Object.Instantiate(prefab)).GetComponent<WeaponProjectile>();
		GameObject target = new GameObject("Target", typeof(Target), typeof(HitRecorder));
		target.transform.position = new Vector3(10, 0, 10);
		shell.SeekerTarget = target.GetComponent<Target>();
		shell.WeaponTargetInterface = target.GetComponent<HitRecorder>();
		shell.Launch();

		// Launched at 15 along z toward a target 45 degrees aside, it turns 0.4 of its speed a step: past 25 degrees in
		// 30 steps.
		for (int i = 0; i < 18; i++) Player.Frame();
		Vector3 v = shell.rigidbody.velocity;
		Assert.InRange(Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg, 25f, 45f);
		Assert.InRange(v.magnitude, 14.99f, 15.01f);

		GameObject body = new GameObject("Body", typeof(Collider), typeof(MeshCollider), typeof(Rigidbody), typeof(HitRecorder));
		body.rigidbody.isKinematic = true;
		body.transform.position = shell.transform.position + new Vector3(1, 0, 0);
		shell.Detonate();
		Assert.Single(body.GetComponent<HitRecorder>().Times);
		foreach (GameObject go in new[] { shell.gameObject, target, body }) Object.DestroyImmediate(go);
	}

	[Fact]
	public void AReactionFiresItsIdleWeaponOnlyAtATargetThatMeetsItsRequirement()
	{
		Weapon weapon = Instance<Weapon>(w => w.WarmupTime = 1);
		WeaponReaction reaction = new GameObject("Reaction", typeof(WeaponReaction)).GetComponent<WeaponReaction>();
		reaction.ActivateOnWeaponKill = true;
		reaction.WeaponsToFire.Add(weapon);
		Target creep = new GameObject("Creep", typeof(Target)).GetComponent<Target>();
		Player.Frame();
		bool Fires(WeaponReaction.ETargetRequirementForActivation requirement, Target target)
		{
			reaction.TargetRequirementForActivation = requirement;
			((Trigger.IPulse)reaction).Pulse(Weapon.OnWeaponKilledTarget, null, target);
			bool fired = weapon.State != Weapon.EState.Waiting;
			weapon.GoToState(Weapon.EState.Waiting);
			return fired;
		}

		Assert.True(Fires(WeaponReaction.ETargetRequirementForActivation.RequireLivingTarget, creep));
		Assert.False(Fires(WeaponReaction.ETargetRequirementForActivation.RequireTarget, null));
		// A dead creep's target is disabled.
		creep.enabled = false;
		Assert.True(Fires(WeaponReaction.ETargetRequirementForActivation.RequireTarget, creep));
		Assert.False(Fires(WeaponReaction.ETargetRequirementForActivation.RequireLivingTarget, creep));
		foreach (Component c in new Component[] { weapon.transform.root, reaction, creep }) Object.DestroyImmediate(c.gameObject);
	}

	[Fact]
	public void TargetsInRangeOfTheAllowedKindsAreGatheredPriorityFirstThenLargest()
	{
		TargetAquire aquire = new GameObject("Sentry", typeof(TargetAquire)).GetComponent<TargetAquire>();
		aquire.AquireAirTargets = false;
		Commander commander = new GameObject("Commander", typeof(Commander)).GetComponent<Commander>();
		commander.PrimaryTargetingPreference = Commander.TargetSortingMethod.Largest;
		aquire.NotifyTargetsGatheredDelegates.Add((Global.DGenericDelegate<TargetAquire>)System.Delegate.CreateDelegate(
			typeof(Global.DGenericDelegate<TargetAquire>), commander, "SortForTargetingPreference"));
		Target Creep(string name, EUnitSize size, float x, bool air = false)
		{
			GameObject go = new GameObject(name, typeof(Target), typeof(Creep));
			go.transform.position = new Vector3(x, 5, 0);
			go.GetComponent<Creep>().Size = size;
			Target t = go.GetComponent<Target>();
			t.IsOnGround = !air;
			t.IsAirborne = air;
			return t;
		}
		Target small = Creep("Small", EUnitSize.Small, 3);
		Target boss = Creep("Boss", EUnitSize.Boss, 4);
		Target medium = Creep("Medium", EUnitSize.Medium, 5);
		Target far = Creep("Far", EUnitSize.Boss, 25);
		Target flyer = Creep("Flyer", EUnitSize.Large, 2, air: true);
		small.IsPriorityTarget = true;
		// A target switched off and on again is registered again.
		medium.enabled = false;
		medium.enabled = true;

		aquire.GatherTargets();

		// The flyer is not a kind this sentry aims at and the far boss is out of its range of 20.
		Assert.Equal(new[] { "Small", "Boss", "Medium" }, aquire.GatheredTargets.Select(t => t.name));
		foreach (Component c in new Component[] { aquire, commander, small, boss, medium, far, flyer }) Object.DestroyImmediate(c.gameObject);
	}

	[Fact]
	public void TierScaledDamageLowersACreepsHealthBarUntilItDiesForScore()
	{
		Host.Load("Level1");
		// At the base health multiplier of 1 (Level1 sets 0.15) one bullet leaves the creep alive.
		SentinelsLevel.Running.CreepBaseHealthMultiplier = 1;
		GUI.PendingPress = "GoIcon";
		Creep creep = null;
		for (int i = 0; i < 300 && !creep; i++)
		{
			Player.Frame();
			creep = (Creep)Object.FindObjectOfType(typeof(Creep));
		}
		Player.Frame();
		GUINormalizedStatusBar bar = creep.GetComponentInChildren<GUINormalizedStatusBar>();
		DamageModelComponent bullet = Object.FindObjectsOfTypeIncludingAssets(typeof(RapidFireGun)).Cast<Weapon>()
			.Select(w => w.DamageModelComponent).First(d => d);
		Assert.Equal(1, bar.NormalizedValue);
		// The gatling's 2 to 4 piercing damage grows by the game's tier scaler, 1.44 at tier 2.
		bullet.CurrentTier = 2;
		Assert.Equal(2.88f, bullet.CurrentModel.Piercing.Minimum, 1e-4f);
		Assert.Equal(5.76f, bullet.CurrentModel.Piercing.Maximum, 1e-4f);
		bullet.CurrentTier = 0;

		Weapon.ApplyDamage(creep.gameObject, bullet, Weapon.GetNewAttackInfo(null, 1));
		Assert.InRange(creep.NormalizedHealth, 0.01f, 0.99f);
		Assert.Equal(creep.NormalizedHealth, bar.NormalizedValue);

		int score = SentinelsLevel.Running.Score;
		while (creep.IsAlive) Weapon.ApplyDamage(creep.gameObject, bullet, Weapon.GetNewAttackInfo(null, 1));
		// The dead creep's score is its health; its bar is reset for the indicator's dying clip.
		Assert.Equal(score + (int)creep.CurrentDamageModel.MaximumCumulativeDamage, SentinelsLevel.Running.Score);
		Assert.True(SentinelsLevel.Running.BountyToAward > 0);
		Assert.Equal(1, bar.NormalizedValue);

		Host.Unload();
	}

	[Fact]
	public void AnUpgradeHandsTheNewTierToTheStructuresDamageModel()
	{
		Host.Load("Level1");
		Structure gatling = (Structure)Object.Instantiate(SentinelsLevel.Running.Commanders[0].BuildableTurrets[0]);
		DamageModelComponent damage = gatling.GetComponentInChildren<DamageModelComponent>();
		Assert.Equal(2, damage.CurrentModel.Piercing.Minimum);

		gatling.AttemptUpgrade();
		// Tier 1 scales the gun's 2 to 4 piercing damage by the game's tier scaler.
		Assert.Equal(1, damage.CurrentTier);
		Assert.Equal(2 * GameManager.Singleton.DamageTierScaler.Scaler(1), damage.CurrentModel.Piercing.Minimum, 1e-4f);
		Assert.True(damage.CurrentModel.Piercing.Minimum > 2);

		Host.Unload();
	}

	[Fact]
	public void MicroStructuresAloneAreGatheredOnceAndNotCopiedAgainOnEachRead()
	{
		Host.Load("Level1");
		// The commanders' turrets and structures come a wave later; only their micro structures are gathered.
		foreach (Commander c in SentinelsLevel.Running.Commanders) c.Availability.TurretWaveOffset = c.Availability.StructuresWaveOffset = 1;
		StructurePlacementHandler builder = StructurePlacementHandler.Singleton;
		builder.RebuildBuildableStructuresList();
		int gathered = builder.SingleBlockBuildableStructures.Count;

		Assert.Equal(2, gathered);
		Assert.Equal(gathered, builder.SingleBlockBuildableStructures.Count);
		Assert.Equal(gathered, builder._SingleBlockBuildableStructuresPrefabs.Count);
		Assert.Empty(builder.BuildableStructures);

		Host.Unload();
	}

	[Fact]
	public void KillsCountTheirStatsForThePortalOnlyOnceItIsConnected()
	{
		Host.Load("Level1");
		GUI.PendingPress = "GoIcon";
		for (int i = 0; i < 300 && Object.FindObjectsOfType(typeof(Creep)).Length < 2; i++) Player.Frame();
		Creep[] creeps = Object.FindObjectsOfType(typeof(Creep)).Cast<Creep>().ToArray();
		DamageModelComponent bullet = Object.FindObjectsOfTypeIncludingAssets(typeof(RapidFireGun)).Cast<Weapon>()
			.Select(w => w.DamageModelComponent).First(d => d);
		// The portal's object, as the main menu leaves it for the page to call.
		GameObject portal = GameObject.Find("Kongregate") ?? new GameObject("Kongregate", typeof(Kongregate));
		List<string> log = new List<string>();
		System.Action<string> output = Debug.Output;
		Debug.Output = log.Add;
		try
		{
			// The level select's submission sends what the kills counted: nothing before the portal connects.
			while (creeps[0].IsAlive) Weapon.ApplyDamage(creeps[0].gameObject, bullet, Weapon.GetNewAttackInfo(null, 1));
			Stat.SubmitAccumulated();
			Assert.DoesNotContain(log, l => l.Contains("kongregate.stats.submit"));

			portal.SendMessage("OnKongregateAPILoaded", "7|ann|tok1");
			while (creeps[1].IsAlive) Weapon.ApplyDamage(creeps[1].gameObject, bullet, Weapon.GetNewAttackInfo(null, 1));
			Stat.SubmitAccumulated();
			Assert.Contains("log: ExternalCall kongregate.stats.submit(CreepsKilled, 1)", log);
			Assert.Contains("log: ExternalCall kongregate.stats.submit(BountyEarned, " + (int)creeps[1].Bounty + ")", log);
		}
		finally
		{
			Debug.Output = output;
			portal.SendMessage("OnKongregateAPILoaded", "0||");
		}

		Host.Unload();
	}
}
