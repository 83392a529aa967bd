// The host's part: the weapons of Level1's turrets as the game's prefabs would hold them: a rapid fire gun, a
// projectile launcher with its shell and blast, their damage models and the clips named for each weapon state.
using UnityEngine;

static partial class Scenes
{
	/// A damage model with the range of its impact and piercing damage.
	static void Damage(GameObject go, float impactMin, float impactMax, float piercingMin, float piercingMax)
	{
		DamageModel m = new DamageModel();
		m.Impact.Minimum = impactMin;
		m.Impact.Maximum = impactMax;
		m.Piercing.Minimum = piercingMin;
		m.Piercing.Maximum = piercingMax;
		Field(go.AddComponent<DamageModelComponent>(), "Model", m);
	}

	/// The clips a weapon plays, one named for each state of its cycle.
	static void WeaponClips(Weapon weapon)
	{
		Clips(weapon.gameObject, "Waiting", "Warmup", "Firing", "PostFireSpinndown", "Cooldown");
	}

	/// The gatling's gun: ten bullets a cycle spread over a second of firing, each doing 2 to 4 piercing damage once its
	/// flight time has passed; the bullet emitter sits on the barrel.
	static void GatlingGun(Structure turret)
	{
		RapidFireGun gun = (RapidFireGun)turret.GetComponent<Sentry>().Weapons[0];
		gun.WarmupTime = 0.3f;
		gun.FiringTime = 1;
		gun.CooldownTime = 0.5f;
		gun.ReloadAtStartup = true;
		gun.ProjectilesAvailablePerCycle.ValueMax = 10;
		gun.BulletEmitter = Make("Bullets", gun.transform, typeof(ParticleEmitter)).GetComponent<ParticleEmitter>();
		gun.BulletEmitter.transform.localPosition = new Vector3(0, 0, 0.5f);
		Damage(gun.gameObject, 0, 0, 2, 4);
		WeaponClips(gun);
	}

	/// The cannon's launcher: one shell a cycle from the muzzle; the shell seeks its target, hits it and blasts the creeps
	/// within 2.5 units for 20 to 30 impact damage. It aims at ground creeps only.
	static void CannonLauncher(Structure turret)
	{
		ProjectileLauncherWeapon gun = (ProjectileLauncherWeapon)turret.GetComponent<Sentry>().Weapons[0];
		gun.WarmupTime = 0.2f;
		gun.FiringTime = 0.1f;
		gun.CooldownTime = 1.5f;
		gun.ProjectilesAvailablePerCycle.ValueMax = 1;
		GameObject muzzle = Make("FiringPoint", gun.transform);
		muzzle.transform.localPosition = new Vector3(0, 0.2f, 0.6f);
		Field(gun, "_FiringPoint", muzzle);
		WeaponClips(gun);

		GameObject shell = Prefab("CannonShell", typeof(MeshFilter), typeof(MeshRenderer), typeof(Rigidbody), typeof(WeaponProjectile));
		shell.GetComponent<MeshFilter>().sharedMesh = Box("CannonShellBody", new Vector3(0.2f, 0.2f, 0.2f));
		shell.renderer.sharedMaterial = Mat("CannonShell");
		shell.rigidbody.useGravity = false;
		Damage(shell, 20, 30, 0, 0);
		WeaponProjectile p = shell.GetComponent<WeaponProjectile>();
		p.MinimumVelocity = 8;
		p.MaximumVelocity = 15;
		p.Acceleration = 20;
		p.MaxLifespan = 4;
		p.BlastRadius = 2.5f;
		p.ScaleExplosions = true;
		p.DetonationObjects = new[] { Prefab("CannonBlast", typeof(DetonatorComponent)) };
		gun.ProjectileToFire = p;
		turret.GetComponent<TargetAquire>().AquireAirTargets = false;
	}
}
