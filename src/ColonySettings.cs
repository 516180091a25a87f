/*
 * Keeps a per-designation flag, saved with the colony, saying whether that kind of work uses only
 * designated targets; the three listed designations start false.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ColonySettings {
	private Dictionary<Designation, bool> onlyUseDesignatedStuff = new Dictionary<Designation, bool>() {
		{ Designation.CutTree, false },
		{ Designation.Mine, false },
		{ Designation.GatherPlant, false }
	};

	public void SetOnlyUseDesignated( Designation designation, bool onlyDesignated ) {
		onlyUseDesignatedStuff[designation] = onlyDesignated;
	}

	/// <summary>
	/// Throws instead of defaulting when the designation was never added, either by the initializer
	/// or by SetOnlyUseDesignated.
	/// </summary>
	public bool ShouldOnlyUseDesignated( Designation designation ) {
		if( !onlyUseDesignatedStuff.ContainsKey( designation ) ) {
			throw new System.Exception( "onlyUseDesignatedStuff should contain designation " + designation );
		}
		return onlyUseDesignatedStuff[designation];
	}
}
