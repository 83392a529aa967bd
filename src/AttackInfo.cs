using UnityEngine;

/* Attack Info to be shared between weapons and weapon projectiles */
public class AttackInfo
{
	public Vector3 WorldHitPosition = new Vector3();
	public Vector3 WorldHitVelocity = new Vector3();
	
	public WeaponProjectile Projectile = null;
	
	/* Weapon may either be specified from here, or gotten from the WeaponThatFiredThis of the Projectile */
	Weapon _Weapon;
	public Weapon Weapon
	{
		// An explicitly set weapon wins, then the projectile's firing weapon, then a Weapon
		// component on the inflictor.
		get
		{
			if(_Weapon)
			{
				return _Weapon;
			}
			else
			if(Projectile)
			{
				return Projectile.WeaponThatFiredThis;
			}
			else
			if(Inflictor)
			{
				return Inflictor.GetComponent<Weapon>();
			}
			
			return null;
		}
		
		set
		{
			_Weapon = value;
		}
	}
		
	/* One thing to note is that the Inflictor, and the root inflictor will not match up if e.g. the bullet bounced once.
	 * Then, this initial bullet will have its original firing gun as the inflictor, but this new, second bullet will
	 * have the bullet its firing from as its inflictor. I don't know if this is important for anything. My envisioned
	 * use for this gameobject is to get special OnKilled script callbacks from projectiles e.g. 
	 */
	public GameObject Inflictor = null;
	
	public float DamageScale = 1;
	
	/// <summary>
	/// Kills are credited only when some weapon can be found; otherwise the report is dropped.
	/// </summary>
	public void ReportKill(GameObject thingKilled)
	{
		if(Weapon)
		{
			Weapon.WeaponKilled(thingKilled);
		}
	}
}
