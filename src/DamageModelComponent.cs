/*
 * Supplies an object's damage model as a cached copy of the serialized Model, scaled by tier and
 * optionally by enemy power, and draws it in tooltips. The cache is rebuilt lazily on the next
 * read after the tier changes, after a clearing phase change, or on every read while the component
 * is disabled.
 */
using UnityEngine;
using LandaVel;

[AddComponentMenu("Sentinels/Damage Model")]
public class DamageModelComponent : MonoBehaviour {	
	public bool AutoScaleToEnemyPower = false;
	public bool DisplayNumbersAsPercentage;
	public bool AutoScaleToTier = true;
	[SerializeField] DamageModel Model = new DamageModel();
	private bool CurrentModelSet;
	private DamageModel _CurrentModel;
	internal DamageModel CurrentModel { 
		get { 
			if(!enabled) ClearCurrentModel();
			if(!CurrentModelSet) { 
				_CurrentModel = new DamageModel(); 
				_CurrentModel.Copy(Model); 
				// Tier scaling is applied before enemy-power scaling.
				if(AutoScaleToTier) _CurrentModel.ApplyScale(GameManager.Singleton.DamageTierScaler.Scaler(CurrentTier));
				if(AutoScaleToEnemyPower) _CurrentModel.ApplyScale(SentinelsLevel.Running.CurrentCreepPower);	
				CurrentModelSet = true;
			} 
			return _CurrentModel; 
		}
	}
	/// <summary>
	/// This model is built fresh on each read with only next-tier scaling; enemy-power scaling is
	/// not applied.
	/// </summary>
	internal DamageModel NextTierModel { 
		get { 
			DamageModel a = new DamageModel();
			a.Copy(Model);
			a.ApplyScale(GameManager.Singleton.DamageTierScaler.Scaler(CurrentTier+1));
			return a;
		}
	}
	private int _CurrentTier;
	public int CurrentTier { get { return _CurrentTier; } set { if(_CurrentTier!=value) { ClearCurrentModel(); _CurrentTier = value; } } }
	private void ClearCurrentModel() { _CurrentModel = null; CurrentModelSet = false; }
	public static DamageModelComponent Get(Component target) { 
		return AdvancedMonoBehavior.GetFromParents<DamageModelComponent>(target.gameObject);
	}
	private void OnLevelPhaseChange(bool clear) {
		if(clear) { CurrentModelSet = false; }
	}
	public Translator.Translation ShortDescription = new Translator.Translation();
	public void OnGUIForTooltip(bool forUpgrade) {
		if(ShortDescription.IsSet) Global.GUIColorize(BaseGameManager.ColorOfGUICast("SmallDescription"), () => GUILayout.Label((string)ShortDescription,Global.Sized(GameManager.FontSizeSmall,GUI.skin.label)));
		// The cast goes through the implicit operator, so it yields CurrentModel.
		var modelForTooltip = (DamageModel) this;
		if(forUpgrade) modelForTooltip = NextTierModel;
		modelForTooltip.DisplayNumbersAsPercentage = CurrentModel.DisplayNumbersAsPercentage = DisplayNumbersAsPercentage;
		// The current model draws its values and is handed the model to compare, which is the
		// next-tier model when forUpgrade is true.
		CurrentModel.OnGUIForTooltip(modelForTooltip);
	}
	private void UpgradeInfoChangedEvent(UpgradeInfo info) {
		CurrentTier = info.CurrentUpgradeTier;
	}
	public static implicit operator DamageModel(DamageModelComponent t) { 
		return t.CurrentModel;
	}
}
