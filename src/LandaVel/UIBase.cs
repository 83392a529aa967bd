/*
 * UI base whose time-blocking query answers false unless a subclass overrides it.
 */
using UnityEngine;
using LandaVel;
namespace LandaVel {
public class	UIBase : AdvancedMonoBehavior {

		internal virtual bool	IsBlockingTime () {
			return false;
		}
		}
}
