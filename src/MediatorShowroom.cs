using System;
using Mediators;
using Mediators.Pedals;

/// <summary>
/// Showroom sub-panel. Its only behaviour is resetting the 3D pedal model to its base transform
/// when the sub-panel opens.
/// </summary>
[Serializable]
public class MediatorShowroom : SubPanelMediatorBase
{
	/// <summary>
	/// Registers with the master, so it must run after the master's Start has created the action
	/// lists.
	/// </summary>
	public override void Init()
	{
		MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
		MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
	}

	public void OnPanelEnable()
	{
		// ignored, showroom is ignored anyway
	}

	public void OnPanelDisable()
	{
		// ignored, showroom is ignored anyway
	}

	public override void OnSubPanelEnable()
	{
		MediatorPedalsMaster.Move3DModelToBaseTransform();
	}

	public override void OnSubPanelDisable()
	{
		// ignored, showroom is ignored anyway
	}

	public override void GetSavedSettings()
	{
		// ignored, showroom is ignored anyway
	}
}
