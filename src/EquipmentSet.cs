/*
 * Equipment for one human has two slots: an action item that goes in a hand and a piece of
 * clothing that goes on the body. Equip picks the slot from the description type and refuses when
 * that slot is full. It then removes the item from the floor or from storage, builds the visible
 * object and records the wearer. Unequip does the reverse and returns the item to storage or to
 * GameState. EquipTemp and UnequipTemp put extra named objects in a hand for a while and hide the
 * real action item until they are cleared. The Get methods read the effects, damage and protection
 * of whatever is in the slots.
 */
using System.Linq;
using UnityEngine;

public class EquipmentSet
{
    /// <summary>
    /// Only one action item fits here. Equip fills the slot only when it is null, so a second
    /// action item is refused until Unequip clears it.
    /// </summary>
    public Equipment actionEquipment = null;
    public Equipment clothingEquipment = null;
    /// <summary>
    /// This is a copy of the worn clothing on the human's selection-icon avatar. Each clothing
    /// equip replaces it, and a clothing unequip destroys it.
    /// </summary>
    public GameObject iconClothing = null;
    /// <summary>
    /// EquipTemp places these objects. They are kept apart from actionEquipment so UnequipTemp can
    /// destroy them without touching the real equipment.
    /// </summary>
    public GameObject tempInLeftHand;
    public GameObject tempInRightHand;

    /// <summary>
    /// Each call moves the clothing's in-hand object to the human's position. It relies on
    /// componentInHand, which Equip sets.
    /// </summary>
    public void Update( HumanAI human )
    {
        if( clothingEquipment != null )
            clothingEquipment.componentInHand.transform.position = human.GetPosition();
    }

    /// <summary>
    /// If the description is neither kind, or its slot is taken, this returns false and changes
    /// nothing. The item is removed from the floor or storage only after a slot has been filled.
    /// </summary>
    public bool Equip( Equipment equipment, HumanAI human )
    {
        bool success = false;
        EquipmentDescription eqDescription = equipment.GetDescription();
        if( eqDescription is ActionEquipmentDescription && actionEquipment == null )
        {
            actionEquipment = equipment;
            // The name becomes the default for the human's current control mode, for example
            // Combat. Any earlier entry for that mode is overwritten.
            defaultActionEquipment[human.controlMode] = equipment.equipmentName;
            success = true;
        }
        else if( eqDescription is ClothingEquipmentDescription && clothingEquipment == null )
        {
            clothingEquipment = equipment;
            defaultClothes[human.controlMode] = equipment.equipmentName;
            success = true;
        }
        if( !success )
            return false;

        //Remove the item from the floor
        if( equipment.componentOnFloor != null )
            Object.Destroy( equipment.componentOnFloor.gameObject );

        //Remove the item from storage
        if( equipment.placedOnStorageModule != null )
            equipment.placedOnStorageModule.TakeFromStorage();

        // For clothing this loaded prefab is instantiated twice: once here for the body and again
        // below for the icon.
        GameObject go = Equipment.LoadGameObject( equipment.equipmentName, false );
        GameObject equippedGo = Object.Instantiate( go );
        equipment.componentInHand = equippedGo.AddComponent<EquipmentComponent>();
        equippedGo.GetComponent<EquipmentComponent>().equipment = equipment;
        if( eqDescription is ActionEquipmentDescription )
        {
            bool rightHand = ( eqDescription as ActionEquipmentDescription ).rightHand;
            bool isAnimated = ( eqDescription as ActionEquipmentDescription ).isAnimated;

            // Passing equippedGo makes PutInHand reuse it instead of loading the separate
            // 'Equipped' prefab.
            PutInHand( rightHand, eqDescription.name, isAnimated, human, equippedGo );
        }
        else
        {
            equippedGo.transform.parent = human.GetGameObject().transform;
            equippedGo.transform.localPosition = Vector3.zero;
            equippedGo.transform.localRotation = Quaternion.identity;

            // Skinned meshes in the clothing are rebound to the avatar's Armature bones so they
            // deform with the body. Only direct children of the instance are checked.
            Transform armature = human.GetAvatar().transform.Find( "Armature" );
            foreach( Transform child in equippedGo.transform )
                if( child.gameObject.GetComponent<SkinnedMeshRenderer>() != null )
                    Helper.ApplySkinnedRendererBonesToArmature( child.gameObject.GetComponent<SkinnedMeshRenderer>(), armature );

            ClothingEquipmentDescription clothingDescription = ( eqDescription as ClothingEquipmentDescription );
            // Parts of the base model are hidden as the clothing's hide mode says. Unequip resets
            // this to None.
            human.SetBaseModelVisibility( clothingDescription.GetObjectHideMode() );

            //Set the clothing on the selection icon
            if( human.iconHumanAvatar != null )
            {
                if( iconClothing != null )
                    Object.Destroy( iconClothing );
                iconClothing = Object.Instantiate( go );
                iconClothing.transform.SetParent( human.iconHumanAvatar.transform );
                iconClothing.transform.localPosition = Vector3.zero;
                iconClothing.transform.localRotation = Quaternion.identity;
                // Only the root and its direct children get the icon avatar's layer. Deeper
                // descendants keep the layer they have in the prefab.
                iconClothing.layer = human.iconHumanAvatar.layer;
                foreach( Transform child in iconClothing.transform )
                    child.gameObject.layer = human.iconHumanAvatar.layer;
                Transform armatureIcon = human.iconHumanAvatar.transform.Find( "Armature" );
                foreach( Transform child in iconClothing.transform )
                    if( child.gameObject.GetComponent<SkinnedMeshRenderer>() != null )
                        Helper.ApplySkinnedRendererBonesToArmature( child.gameObject.GetComponent<SkinnedMeshRenderer>(), armatureIcon );
            }
        }

        //Complete tutorial part
        if( human.faction.GetFactionType() == FactionType.Colony )
            human.humanManager.GetComponent<TutorialManager>().HasEquippedSomething();
        // This runs last, once every object exists, and links the equipment to its wearer. Unequip
        // clears wornByHuman again.
        equipment.SetWornByHuman( human );
        return true;
    }

    /// <summary>
    /// The given hand is cleared first, then the real action item is hidden. If the name is null,
    /// empty or "nothing", the hand stays empty but the action item still stays hidden until
    /// UnequipTemp is called.
    /// </summary>
    public void EquipTemp( bool rightHand, string itemName, HumanAI human )
    {
        UnequipTemp( rightHand );

        if( actionEquipment != null )
        {
            actionEquipment.componentInHand.gameObject.SetActive( false );
        }

        //Equip the item
        if( itemName != null && itemName != "" && itemName != "nothing" )
        {
            GameObject newlyEquipped = PutInHand( rightHand, itemName, false, human );
            if( rightHand )
                tempInRightHand = newlyEquipped;
            else
                tempInLeftHand = newlyEquipped;
        }
    }

    public void UnequipTemp( bool rightHand )
    {
        // Only the requested hand is cleared. The action item is shown again even if the other
        // hand still holds a temporary object.
        GameObject tempItem = rightHand ? tempInRightHand : tempInLeftHand;

        if( tempItem != null )
            Object.Destroy( tempItem );

        if( actionEquipment != null )
            actionEquipment.componentInHand.gameObject.SetActive( true );
    }

    /// <summary>
    /// Both slots, either of which may be null, are handed to the EquipmentManager on the
    /// WorldScripts-tagged object. This does not go through Unequip, so nothing goes back to
    /// storage or GameState.
    /// </summary>
    public void OnDestroy()
    {
        EquipmentManager em = GameObject.FindWithTag( "WorldScripts" ).GetComponent<EquipmentManager>();
        em.DestroyEquipment( actionEquipment );
        em.DestroyEquipment( clothingEquipment );
    }

    /// <summary>
    /// With no go given, this loads 'Equipment/&lt;name&gt;Equipped' from Resources and throws if
    /// it is missing. For example, the name "Spear" loads Equipment/SpearEquipped and, when
    /// animated, the controller Equipment/SpearController. The object is then parented to the
    /// ragdoll's right or left item transform with a zero local offset.
    /// </summary>
    private GameObject PutInHand( bool rightHand, string name, bool isAnimated, HumanAI human, GameObject go = null )
    {
        if( go == null )
        {
            GameObject equippedPrefab = Resources.Load<GameObject>( "Equipment/" + name + "Equipped" );

            if( equippedPrefab == null )
                throw new System.Exception( "Can't find object 'Resources/Equipment/" + name + "Equipped" );

            go = Object.Instantiate( equippedPrefab );
        }

        if( isAnimated )
        {
            //We get animation controller for equipped weapon version
            go.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>( "Equipment/" + name + "Controller" );
        }

        if( rightHand )
        {
            go.transform.parent = human.GetRagdoll().GetRightItemTransform();
            go.transform.localPosition = Vector3.zero;
        }
        else
        {
            go.transform.parent = human.GetRagdoll().GetLeftItemTransform();
            go.transform.localPosition = Vector3.zero;
        }

        go.transform.localRotation = Quaternion.identity;
        if( isAnimated )
        {
            go.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>( "Equipment/" + name + "Controller" );
            // Animated items are turned 90 degrees about local X relative to the hand transform.
            // This overrides the identity rotation set just above.
            go.transform.localEulerAngles = new Vector3( 90, 0, 0 );
        }

        return go;
    }

    //stupid method for one special case
    public void SetAnimationParameter( string parameterName, bool value )
    {
        // Only the 'isAttackingBow' parameter is passed on. It is applied only when the in-hand
        // object has an Animator with a controller, such as the one PutInHand assigns for animated
        // items.
        if( parameterName == "isAttackingBow" )
            if (actionEquipment != null && actionEquipment.componentInHand != null )
            {
                Animator animator = actionEquipment.componentInHand.GetComponent<Animator>();
                if( animator != null && animator.runtimeAnimatorController != null )
                    animator.SetBool( parameterName, value );
            }
    }

    /// <summary>
    /// unequipWeapon selects the action slot; otherwise the clothing slot is used. An empty slot
    /// returns null with no side effects.
    /// </summary>
    public Equipment Unequip( bool unequipWeapon, HumanAI human )
    {
        if( ( unequipWeapon && actionEquipment == null )
            || ( !unequipWeapon && clothingEquipment == null ) )
            return null;

        Equipment equipment = null;
        if( unequipWeapon )
        {
            equipment = actionEquipment;
            actionEquipment = null;
        }
        else
        {
            equipment = clothingEquipment;
            clothingEquipment = null;
            human.SetBaseModelVisibility( ClothingEquipmentDescription.ObjectHideMode.None );
            if( iconClothing != null )
                Object.Destroy( iconClothing );
        }
        equipment.wornByHuman = null;

        if( equipment.componentInHand != null )
            Object.Destroy( equipment.componentInHand.gameObject );
        // Equipment that still refers to a storage module goes back into it, with stacking
        // allowed. Otherwise one unit is added to GameState under its name.
        if( equipment.placedOnStorageModule != null )
            equipment.placedOnStorageModule.PutInStorage( equipment, allowStacking: true );
        else
            GameState.Instance.AddEquipment( equipment.equipmentName, 1 );
        return equipment;
    }

    /// <summary>
    /// The first matching pair from GetEffects is used, so the action item wins over clothing with
    /// the same effect. For example, if action gives (E, 1.5) and clothing gives (E, 0.8), the
    /// result is 1.5. A missing effect, or a query for None, returns -1.
    /// </summary>
    public float GetEffectFactor( EquipmentEffect effect )
    {
        Pair<EquipmentEffect, float> eff = GetEffects().FirstOrDefault( x => x.first == effect );
        if( eff != null && eff.first != EquipmentEffect.None )
            return eff.second;
        return -1;
    }

    /// <summary>
    /// The list holds zero, one or two pairs, one per filled slot, with the action item first.
    /// </summary>
    public System.Collections.Generic.List<Pair<EquipmentEffect, float>> GetEffects()
    {
        System.Collections.Generic.List<Pair<EquipmentEffect, float>> result = new System.Collections.Generic.List<Pair<EquipmentEffect, float>>();

        if( actionEquipment != null )
            result.Add( new Pair<EquipmentEffect, float>( actionEquipment.GetDescription().GetEquipmentEffect(),
                actionEquipment.GetDescription().equipmentEffectFactor ) );
        if( clothingEquipment != null )
            result.Add( new Pair<EquipmentEffect, float>( clothingEquipment.GetDescription().GetEquipmentEffect(),
                clothingEquipment.GetDescription().equipmentEffectFactor ) );

        return result;
    }

    public System.Collections.Generic.List<EquipmentEffect> GetActionEquipmentEffects()
    {
        System.Collections.Generic.List<EquipmentEffect> result = new System.Collections.Generic.List<EquipmentEffect>();

        if( actionEquipment != null )
            result.Add( actionEquipment.GetDescription().GetEquipmentEffect() );

        return result;
    }

    public float GetBaseDamage()
    {
        if( actionEquipment == null )
            return 0;
        return ( actionEquipment.GetDescription() as ActionEquipmentDescription ).damage;
    }

    /// <summary>
    /// With no clothing this returns a fixed protection of 5, whereas GetBaseDamage returns 0 when
    /// no weapon is held.
    /// </summary>
    public float GetBaseProtection()
    {
        if( clothingEquipment == null )
            return 5f;
        return ( clothingEquipment.GetDescription() as ClothingEquipmentDescription ).protection;
    }

    /// <summary>
    /// An empty slot gives null. Otherwise the direct cast throws if the stored description is of
    /// the other kind.
    /// </summary>
    public ActionEquipmentDescription GetActionEquipmentDescription()
    {
        if( actionEquipment == null )
            return null;
        return (ActionEquipmentDescription)actionEquipment.GetDescription();
    }

    public ClothingEquipmentDescription GetClothingEquipmentDescription()
    {
        if( clothingEquipment == null )
            return null;
        return (ClothingEquipmentDescription)clothingEquipment.GetDescription();
    }

    public bool HasSomeEquipment()
    {
        return actionEquipment != null || clothingEquipment != null;
    }

    /// <summary>
    /// This maps each control mode to the name of the last action item equipped in that mode. Both
    /// modes start as null, and Equip overwrites the entry for the current mode.
    /// </summary>
    public System.Collections.Generic.Dictionary<ControlMode, string> defaultActionEquipment = new System.Collections.Generic.Dictionary<ControlMode, string> {
        { ControlMode.Civilian, null },
        { ControlMode.Combat, null }
    };

    public System.Collections.Generic.Dictionary<ControlMode, string> defaultClothes = new System.Collections.Generic.Dictionary<ControlMode, string> {
        { ControlMode.Civilian, null },
        { ControlMode.Combat, null }
    };
}
