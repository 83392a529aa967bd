// The host's part: what Level1 holds for upgrades: the adjustments of the build bar, the gatling turret's tier cap, and its
// gun's damage model and barrel (a renderer of its own, which the upgrade tool colours).
using System;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	static void Upgrades(SentinelsLevel level)
	{
		Structure gatling = level.Commanders[0].BuildableTurrets[0];
		gatling.CurrentUpgradeInfo.MaximumUpgradeTier = 1;
		GameObject gun = gatling.GetComponent<Sentry>().Weapons[0].gameObject;
		gun.AddComponent<MeshRenderer>().sharedMaterial = Mat("GatlingBarrel");
		DamageModel damage = new DamageModel();
		damage.Impact.Minimum = 10;
		damage.Impact.Maximum = 20;
		Field(gun.AddComponent<DamageModelComponent>(), "Model", damage);

		level.AvailableAdjustments.Add(AdjustmentPrefab("CreepBait", "Creep Bait", SentinelsAdjustment.SentinelsAdjustmentInstance.EType.CreepBait, 50, 0));
		level.AvailableAdjustments.Add(AdjustmentPrefab("AmmoResupply", "Ammo Resupply", SentinelsAdjustment.SentinelsAdjustmentInstance.EType.AmmoResupply, 50, 1));
		level.AvailableAdjustments.Add(AdjustmentPrefab("ShieldRecharge", "Shield Recharge", SentinelsAdjustment.SentinelsAdjustmentInstance.EType.ShieldRecharge, 100, 0));
	}

	/// An adjustment of the build bar: its effect, price, wave cooldown, icon and name.
	static SentinelsAdjustment AdjustmentPrefab(string name, string title, SentinelsAdjustment.SentinelsAdjustmentInstance.EType type, int price, int waveCooldown)
	{
		GameObject go = Prefab(name, typeof(SentinelsAdjustment), typeof(ObjectInfo));
		SentinelsAdjustment adjustment = go.GetComponent<SentinelsAdjustment>();
		adjustment.UpgradeInfo = new UpgradeInfo();
		Field(adjustment.UpgradeInfo, "_InitialPurchasePrice", price);
		adjustment.Instance.Type = type;
		adjustment.WaveCooldown = waveCooldown;
		ObjectInfo info = go.GetComponent<ObjectInfo>();
		info._Icon = Blank(name + "Icon");
		info.Name = new Translator.Translation(title);
		info.Description = new Translator.Translation(title + ".");
		return adjustment;
	}
}
