/*
 * Merges GameObjects from an optional gatherer, a serialized direct list and the static
 * GlobalFillDelegates into one list. That list is built on the first read of Objects and kept
 * until FlushCache. The Gatherer and DirectReferences getters flush the cache because callers can
 * change what they return, so the next Objects read rebuilds it. The Assured variants first create
 * an empty gatherer or list when none exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandaVel
{
	[System.Serializable]
	public class InternalHeavyweightGameObjectReference
	{
		[SerializeField]
		GameObjectGatherer _Gatherer;
		[SerializeField]
		List<GameObject> _DirectReferences;
		public string SpecialtyInfo;
		public bool RemoveNulls = true;

		List<GameObject> _Objects;

		/// <summary>
		/// Shared by every instance; each delegate runs on every rebuild of any instance's Objects
		/// and may add to the list it is handed.
		/// </summary>
		public static List<DFill> GlobalFillDelegates = new List<DFill>();

		public GameObjectGatherer Gatherer
		{
			get
			{
				FlushCache();
				return _Gatherer;
			}
		}
		public GameObjectGatherer AssuredGatherer
		{
			get
			{
				if (_Gatherer == null)
				{
					_Gatherer = new GameObjectGatherer();
				}
				return Gatherer;
			}
		}
		public GameObject Owner
		{
			get
			{
				if (_Gatherer == null)
				{
					return null;
				}
				return _Gatherer.SourceGameObject;
			}
			set
			{
				Gatherer.SourceGameObject = value;
			}
		}
		/// <summary>
		/// Only drops the cached merge; the gatherer and the direct list keep their contents.
		/// </summary>
		public void Clear()
		{
			FlushCache();
		}
		public List<GameObject> DirectReferences
		{
			get
			{
				FlushCache();
				return _DirectReferences;
			}
		}
		public List<GameObject> AssuredDirectReferences
		{
			get
			{
				if (_DirectReferences == null)
				{
					_DirectReferences = new List<GameObject>();
				}
				return DirectReferences;
			}
		}

		void FlushCache()
		{
			_Objects = null;
		}
		public List<GameObject> Objects
		{
			get
			{
				if (_Objects == null)
				{
					_Objects = new List<GameObject>();
					if (_Gatherer != null)
					{
						_Objects.AddRange(_Gatherer.GatheredGameObjects);
					}
					// Order of the merged list is gatherer results, then direct references, then
					// whatever the fill delegates add, with nulls stripped last when RemoveNulls
					// is set.
					if (_DirectReferences != null)
					{
						_Objects.AddRange(_DirectReferences);
					}
					//add cached globalfill objs
					foreach (DFill dd in GlobalFillDelegates)
					{
						dd(this, _Objects);
					}
					if (RemoveNulls)
					{
						Global.RemoveNull(_Objects);
					}
				}
				return _Objects;
			}
		}
		public delegate void DFill(InternalHeavyweightGameObjectReference reference, List<GameObject> objectList);
	}
}
